// Stand-in for the maker's package utility: only the unzipfile command the transport manager runs.
using System;
using System.IO.Compression;

namespace PackageUtility
{
    class Program
    {
        /// <summary>
        /// PackageUtility.exe unzipfile ZIP DEST ENTRY: extracts ENTRY of ZIP to the file DEST.
        /// Exits 1 when the command, the zip or the entry is wrong.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 4 || args[0] != "unzipfile")
            {
                Console.Error.WriteLine("usage: PackageUtility.exe unzipfile ZIP DEST ENTRY");
                return 1;
            }

            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(args[1]))
                {
                    ZipArchiveEntry entry = zip.GetEntry(args[3]);
                    if (entry == null)
                    {
                        Console.Error.WriteLine("no " + args[3] + " in " + args[1]);
                        return 1;
                    }
                    entry.ExtractToFile(args[2], true);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }
    }
}
