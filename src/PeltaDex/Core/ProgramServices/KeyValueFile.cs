/*
 * Keeps string settings in a sorted list that is loaded from and saved to a plain text file of
 * key=value lines. Load feeds each line into the list through SetString. The typed getters parse
 * values on demand and write the default back into the list when a key is missing or does not
 * parse. Save rewrites the whole file in key order, and the finalizer calls Save, so stored
 * defaults reach the file when the object is collected if a file name is set.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace PeltaDex.Core.ProgramServices
{
    public class KeyValueFile
    {
        #region Constructors, Destructors

        public KeyValueFile()
        {
            Init();
        }
        public KeyValueFile(string filename)
        {
            Init();
            Load(filename);
        }
        ~KeyValueFile()
        {
            Save();
        }

        #endregion

        #region Local Data and Functions

        /// <summary>
        /// Key order here fixes the order in which Save writes lines.
        /// </summary>
        protected SortedList data;
        /// <summary>
        /// Set by Load even when loading fails, and by SaveAs, so a later Save writes to that path.
        /// </summary>
        protected string filename;
        /// <summary>
        /// True only after a Load that read at least one entry.
        /// </summary>
        protected bool dataLoaded;

        protected virtual void Init()
        {
            data = new SortedList();
            dataLoaded = false;
            filename = null;
        }

        #endregion

        #region Load, Save, SaveAs

        /// <summary>
        /// Returns true only when the list holds at least one entry afterwards; a missing or
        /// unreadable file is swallowed and gives false. Entries are added on top of whatever the
        /// list already holds.
        /// </summary>
        public bool Load(string filename)
        {
            bool retValue = false;
            bool done = false;
            string line;
            StreamReader stream = null;

            this.filename = filename;
            try
            {
                stream = new StreamReader(filename);
                while (!done)
                {
                    line = stream.ReadLine();
                    if (line != null)
                    {
                        // Empty lines and lines whose first character is not a letter or digit,
                        // such as lines starting with '#' or a space, are skipped.
                        if (line.Length > 0 && Char.IsLetterOrDigit(line, 0))
                        {
                            // A line with a second '=' splits into three parts and is dropped, so
                            // 'url=a=b' is ignored, while 'Port = 80' becomes key Port with value
                            // 80.
                            string[] parts = Regex.Split(line, "=");
                            if (parts.Length == 2)
                            {
                                string key = parts[0].Trim();
                                string val = parts[1].Trim();
                                SetString(key, val);
                            }
                        }
                    }
                    else
                    {
                        done = true;
                    }
                }
                if (data.Count > 0) 
                { 
                    retValue = true; 
                }
            }
            catch
            {
            }
            finally
            {
                if (stream != null) 
                { 
                    stream.Close(); 
                }
            }
            dataLoaded = retValue;
            return retValue;
        }

        /// <summary>
        /// Writes nothing when no file name is set, and replaces the file rather than appending.
        /// Exceptions are swallowed, and the method returns false whatever happens.
        /// </summary>
        public bool Save()
        {
            bool retValue = false;
            StreamWriter stream = null;

            try
            {
                if (filename != null)
                {
                    stream = new StreamWriter(filename);
                    foreach (string key in data.Keys)
                    {
                        string val = (string)data[key];
                        stream.WriteLine(key + "=" + val);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (stream != null) stream.Close();
            }
            return retValue;
        }

        public bool SaveAs(string filename)
        {
            this.filename = filename;
            return (Save());
        }

        #endregion     

        #region Query Functions

        /// <summary>
        /// When the key is missing or holds null and the default is not null, the default is stored
        /// and returned; with a null default, null is returned and nothing is stored.
        /// </summary>
        public virtual string GetString(string keyString, string defaultString)
        {
            string retValue = null;
            if (data.ContainsKey(keyString))
            {
                retValue = (string)data[keyString];
            }
            if (retValue==null)
            {
                if (defaultString != null)
                {
                    retValue = defaultString;
                    Set(keyString, retValue);
                }
            }
            return retValue;
        }

        public virtual int GetInt(string keyString, int defaultValue)
        {
            string retVal;
            int retValue = defaultValue;
            // The default travels as text, so a missing key stores '5' for a default of 5 and
            // parses it back.
            retVal = GetString(keyString, defaultValue.ToString());
            try
            {
                retValue = Convert.ToInt32(retVal.Trim());
            }
            catch
            {
                // An unparsable value such as 'abc' is replaced in the list by the default, and
                // the default is returned.
                Set(keyString, retValue);
            }
            return retValue;
        }

        public virtual double GetDouble(string keyString, double defaultValue)
        {
            string retVal;
            double retValue = defaultValue;
            retVal = GetString(keyString, defaultValue.ToString());
            try
            {
                retValue = Convert.ToDouble(retVal.Trim());
            }
            catch
            {
                Set(keyString, retValue);
            }
            return retValue;
        }

        public virtual bool GetBool(string keyString, bool defaultBool)
        {
            string retVal;
            bool retValue = defaultBool;
            retVal = GetString(keyString, defaultBool.ToString());
            // ToLower makes the match case-insensitive, so 'YES' gives true. Anything else, such
            // as 'maybe', keeps the default and overwrites the entry with it, stored as 'True' or
            // 'False'.
            switch (retVal.ToLower())
            {
                case "1": retValue = true; break;
                case "y": retValue = true; break;
                case "yes": retValue = true; break;
                case "on": retValue = true; break;
                case "true": retValue = true; break;
                case "0": retValue = false; break;
                case "n": retValue = false; break;
                case "no": retValue = false; break;
                case "off": retValue = false; break;
                case "false": retValue = false; break;
                default:
                    Set(keyString, retValue);
                    break;
            }
            return retValue;
        }

        #endregion

        #region Set Functions

        /// <summary>
        /// Stores the value's ToString text, replacing any existing entry; a null value throws
        /// here, and SetString lets that exception through.
        /// </summary>
        protected virtual bool Set(string keyString, object valueItem)
        {
            if (data.ContainsKey(keyString))
            {
                data[keyString] = valueItem.ToString();
            }
            else
            {
                data.Add(keyString, valueItem.ToString());
            }
            return true;
        }
        public virtual bool SetString(string keyString, string valueString)
        {
            // Null or empty keys are ignored, yet the call still returns true.
            if (keyString != null && keyString != "")
            {
                Set(keyString, valueString);
            }
            return true;
        }
        public virtual bool SetInt(string keyString, int valueInt)
        {
            return (SetString(keyString, valueInt.ToString()));
        }
        public virtual bool SetBool(string keyString, bool valueBool)
        {
            return (SetString(keyString, valueBool.ToString()));
        }
        public virtual bool SetDouble(string keyString, double valueDouble)
        {
            return (SetString(keyString, valueDouble.ToString()));
        }

        #endregion
    }
}
