// Stand-in for the maker's messaging library: frames are text files of key=value lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Slingshot.HighAvailabilityMessaging
{
    /// <summary>
    /// Reads and writes frames as key=value lines, one public property a line.
    /// </summary>
    internal static class Frame
    {
        private static int counter = 0;

        public static Dictionary<string, string> Read(string path)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int split = line.IndexOf('=');
                if (split > 0)
                    values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
            return values;
        }

        public static T Load<T>(string path) where T : new()
        {
            T frame = new T();
            Dictionary<string, string> values = Read(path);
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                string value;
                if (!property.CanWrite || !values.TryGetValue(property.Name, out value))
                    continue;
                Type type = property.PropertyType;
                if (type.IsEnum)
                    property.SetValue(frame, Enum.Parse(type, value, true), null);
                else
                    property.SetValue(frame, Convert.ChangeType(value, type, CultureInfo.InvariantCulture), null);
            }
            return frame;
        }

        public static string Text(object frame, string separator)
        {
            List<string> lines = new List<string>();
            foreach (PropertyInfo property in frame.GetType().GetProperties())
                lines.Add(property.Name + "=" + Convert.ToString(property.GetValue(frame, null), CultureInfo.InvariantCulture));
            return string.Join(separator, lines.ToArray());
        }

        public static void Write(string folder, object frame)
        {
            Directory.CreateDirectory(folder);
            string name = string.Format("{0:yyyyMMddHHmmssfff}-{1:D5}-{2}.frame", DateTime.UtcNow, Interlocked.Increment(ref counter), frame.GetType().Name);
            File.WriteAllText(Path.Combine(folder, name), Text(frame, Environment.NewLine) + Environment.NewLine);
        }
    }
}
