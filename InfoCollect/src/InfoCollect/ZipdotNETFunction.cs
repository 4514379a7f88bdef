/*
 * Wraps DotNetZip to pack a local folder into a password-protected archive and to unpack an
 * archive into a folder beside it. Both methods write any failure to standard error and rethrow
 * it.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;

namespace InfoCollect
{
    public class ZipdotNETFunction
    {
        public static void ZipDirectory(string[] args, string Password)
        {
            // args[0] is the folder to pack and args[1] the archive path to write; an array with
            // fewer than two elements throws IndexOutOfRangeException before the try.
            string zipDirectory = args[1];
            string strLocalPath = args[0];
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.Password = Password;
                    zip.AddDirectory(strLocalPath);
                    
                    zip.Save(zipDirectory);
                }
            }
            catch (Exception exec)
            {
                // Failures are written to stderr and passed on to the caller.
                Console.Error.WriteLine("Exception during zipping " + exec);
                throw;
            }
        }
        public static void UnZipDirectory(string ZipFilePath, string Password)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(ZipFilePath))
                {
                    zip.Password = Password;
                    foreach (ZipEntry file in zip)
                    {
                        // Extracts into a folder named after the archive path minus its last four
                        // characters, so C:\data\logs.zip gives C:\data\logs; existing files there
                        // are overwritten without prompting.
                        file.Extract(ZipFilePath.Remove(ZipFilePath.Length - 4), ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }
            catch (Exception exec)
            {
                Console.Error.WriteLine("Exception during zipping " + exec);
                throw;
            }
        }
    }
}
