using System;
using System.IO;
using System.Diagnostics;

using GalviVia;

namespace TransportManager
{
	internal class MailboxManager   
	{ 
		static private TMLog log = TMLog.Logger;  
		//------------------------------
		// Constructors   
		//------------------------------
		public MailboxManager()
		{
		} 

		~MailboxManager()
		{
		}   
		 

		static public FileInfo[] CheckOutBox()
		{
			 
			FileInfo[] files = null; 

			DirectoryInfo direc = new DirectoryInfo(GlobalInfo.LOCAL_OUTBOX);   

			// Top-level files only; an empty folder gives an empty array.
			files = direc.GetFiles();
			
			return files;
		} 

	 
		static public void DeleteOutboxContent()
		{       
		 

			 
			FileInfo[] files = null; 

			DirectoryInfo direc = new DirectoryInfo(GlobalInfo.LOCAL_OUTBOX);   

			files = direc.GetFiles();

			// A locked file is logged and left in place; the loop goes on with the rest.
			foreach (FileInfo file in files )
			{
				try 
				{
					System.IO.File.Delete(file.FullName);  
				}
				catch( System.IO.IOException ie)
				{
					log.Write(MessageHeader.ERROR, ie.Message, "DeleteOutboxContent");   
					log.Write(MessageHeader.ERROR, "file in use [" + file.Name + "]", "DeleteOutboxContent");   
				}
			} 
		}
		public static void CleanMailboxCache() 
		{
			log.Write(MessageHeader.STATUS, "clean cache folder", "CleanMailboxCache");   

			FileInfo[] files = null; 

			DirectoryInfo direc = new DirectoryInfo(GlobalInfo.LOCAL_MAILBOX_CACHE);   

			files = direc.GetFiles();


			foreach (FileInfo file in files )
			{
				try
				{
					if( MailboxManager.IsFileObselete(file) )
					{
						System.IO.File.Delete(file.FullName);  
					}
				}

				// exception if sqlserver is transfering the file to our cache folder.
				// this situation may happen very frequently.
				catch( System.IO.IOException ie)
				{
					log.Write(MessageHeader.ERROR, ie.Message, "CleanMailboxCache");   
					log.Write(MessageHeader.ERROR, "file in use [" + file.Name + "]", "CleanMailboxCache");   
				}
			} 
		}
		public static void ClearMailboxCache() 
		{
			log.Write(MessageHeader.STATUS, "clear cache folder", "CleanMailboxCache");   

			FileInfo[] files = null; 

			DirectoryInfo direc = new DirectoryInfo(GlobalInfo.LOCAL_MAILBOX_CACHE);   

			files = direc.GetFiles();


			foreach (FileInfo file in files )
			{
				try
				{
					  
						// Deletes regardless of age, unlike CleanMailboxCache.
						System.IO.File.Delete(file.FullName);  
					 
				}

				// exception if sqlserver is transfering the file to our cache folder.
				// this situation may happen very frequently.
				catch( System.IO.IOException ie)
				{
					log.Write(MessageHeader.ERROR, ie.Message, "ClearMailboxCache");   
					log.Write(MessageHeader.ERROR, "file in use [" + file.Name + "]", "ClearMailboxCache");   
				}
			} 
		}

		/// <summary>
		/// Only month and day are compared; the year is not, so a file written in the current month
		/// is never obsolete here.
		/// </summary>
		public static bool IsFileObselete(  FileInfo file )
		{
			bool isObselete = false;


			// year boundary
			if (file.LastWriteTime.Month == 12 && DateTime.Now.Month == 1 )
			{ 
				// December against January differs by 11, so it is handled before the general
				// month test: written Dec 20, it is obsolete from Jan 21.
				if( file.LastWriteTime.Day < DateTime.Now.Day )
				{
					isObselete = true;
				}
			}
			else if( Math.Abs(file.LastWriteTime.Month - DateTime.Now.Month) > 1 )
			{ 
				isObselete = true; 
			}
			else if (file.LastWriteTime.Month > DateTime.Now.Month )
			{ 
					isObselete = true;    
			}


			else if ( file.LastWriteTime.Month < DateTime.Now.Month )
			{
				// A file from the previous month goes once today's day passes its day: written
				// March 10, it is obsolete from April 11.
				if( file.LastWriteTime.Day < DateTime.Now.Day )
				{
					isObselete = true;
				} 
			}
			
				return  isObselete;  
			 
		}

		// delete files and folders resided under the work folder
		// this is a safe delete since it does not delete the work folder itself
		static public void DeletePackageDirContent()
		{       


			 
			FileInfo[] files = null; 

			DirectoryInfo direc = new DirectoryInfo(   GlobalInfo.PACKAGE_FOLDER );   

			files = direc.GetFiles();

			// clean files under package folder (not nested folders)
			foreach (FileInfo file in files )
			{
				try 
				{
					System.IO.File.Delete(file.FullName);  
				}
				catch( System.IO.IOException ie)
				{
					log.Write(MessageHeader.ERROR, ie.Message, "DeletePackageDirContent");   
					log.Write(MessageHeader.ERROR, "file in use [" + file.Name + "]", "DeletePackageDirContent");   
				}
			} 
			// remove nested folders with their content
			DirectoryInfo[] nested = direc.GetDirectories();

			foreach (DirectoryInfo one in nested)
			{
				 
					// Recursive delete; an exception here is not caught and reaches the caller,
					// unlike the file deletes above.
					System.IO.Directory.Delete( one.FullName, true);  
				 
			} 
		}

		static public FileInfo[] CheckInBox()
		{
			FileInfo[] files = null;

			DirectoryInfo direc = new DirectoryInfo(GlobalInfo.LOCAL_INBOX);   
			
			files = direc.GetFiles();

			return files;
		} 

		// get package type for a package by unzipping its manifest file    
		// and reading the PackageType line in the manifest file
		// returns "unknown" if fail to get type
		static public string GetPackageType( string packageName )
		{
			string packageType = "unknown";

			// package utility program resides in the wireless folder 
			// 1, unzip manifest file from package to temp folder
			// 2, read the package type from local copy of manifest file   
			// 3, delete local copy of the manifest file 

			// quotes are not valid in file names; stripping them keeps the argument list intact
			string safePackageName = (packageName ?? "").Replace("\"", "");
 
			string param =  "unzipfile \"" + safePackageName + "\" \"" + GlobalInfo.TEMP_FOLDER + "\\manifest.txt\" \"manifest.txt\""; 
			
			string utilityName = GlobalInfo.WIRELESS_FOLDER + @"\PackageUtility.exe";
			
			ProcessStartInfo startInfo = new ProcessStartInfo(utilityName, param );
			startInfo.WindowStyle = ProcessWindowStyle.Hidden; 

			startInfo.CreateNoWindow = true;
			// CreateNoWindow only takes effect when the shell is not used.
			startInfo.UseShellExecute = false;
			
			System.Diagnostics.Process myprocess = System.Diagnostics.Process.Start(startInfo);

			// Waits at most 200000 ms (200 s); a utility still running then is ended, the manifest
			// is not read and "unknown" is returned.
			myprocess.WaitForExit(200000);
			bool exited = myprocess.HasExited;
			if (!exited)
				myprocess.Kill();
			myprocess.Dispose();


			if (exited)
			{
				if ( System.IO.File.Exists( GlobalInfo.TEMP_FOLDER + "\\manifest.txt")  )
				{
					try
					{
						PeltaDex.Core.ProgramServices.KeyValueFile kvFile = new PeltaDex.Core.ProgramServices.KeyValueFile( GlobalInfo.TEMP_FOLDER + "\\manifest.txt");  
		                 
						// A manifest without a PackageType key also yields "unknown".
						packageType        =  kvFile.GetString("PackageType", "unknown");  
						// its finalizer would save the manifest again after the delete below
						GC.SuppressFinalize(kvFile);

						// delete local manifest file from temp folder
						System.IO.File.Delete(   GlobalInfo.TEMP_FOLDER + "\\manifest.txt");    

					}
					catch (System.IO.IOException ie)
					{
						log.Write(MessageHeader.ERROR, ie.Message, "GetPackageType");   
						// If only the delete failed, the type already read is returned.
						return packageType;
					}       
	                	
				} 
			}
			 

			return packageType;
		}
	}
}
