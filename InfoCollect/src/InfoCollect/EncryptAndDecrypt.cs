/*
 * Encrypts and decrypts files with DES, taking an 8-character key string whose bytes serve as both
 * the key and the IV. GenerateKey produces such a string from a random DES key. EncryptFile writes
 * one encrypted file. The array overload of DecryptFile appends the decrypted content of several
 * part files, in order, to one output. DecryptFileRecursive walks a folder tree, groups part files
 * by name, decrypts each group through that overload and then deletes the parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;

namespace InfoCollect
{
    public class EncryptAndDecrypt
    {
        [DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
        public static extern bool ZeroMemory(IntPtr Destination, int Length);

        /// <summary>
        /// Метод генерации ключа DES-алгоритма 
        /// </summary>
        public static string GenerateKey()
        {
            // Create an instance of Symetric Algorithm.Key and IV is generated automatically.
            DESCryptoServiceProvider desCrypto = (DESCryptoServiceProvider)DESCryptoServiceProvider.Create();

            // Use the Automatically generated key for Encryption. Each byte keeps its low seven
            // bits, so the ASCII string gives back the same bytes.
            byte[] key = desCrypto.Key;
            for (int i = 0; i < key.Length; i++)
            {
                key[i] &= 0x7F;
            }
            // One character per key byte, eight for DES, so the string turns back into the same
            // eight bytes when it is passed to the encrypt and decrypt methods.
            return Encoding.ASCII.GetString(key);
        }

        /// <summary>
        /// Метод шифрования файла
        /// </summary>
        /// <param name="sInputFilename">Путь к файлу для шифрования</param>
        /// <param name="sOutputFilename">Путь к файлу шифра</param>
        /// <param name="sKey">Ключ</param>
        public static void EncryptFile(string sInputFilename, string sOutputFilename, string sKey)
        {
            using (FileStream fsInput = new FileStream(sInputFilename,
                                        FileMode.Open,
                                        FileAccess.Read))
            using (FileStream fsEncrypted = new FileStream(sOutputFilename,
                                            FileMode.Create,
                                            FileAccess.Write))
            {
                DESCryptoServiceProvider desCrypto;

                desCrypto = new DESCryptoServiceProvider();

                // The key string must encode to exactly the DES key and block size of 8 bytes, or
                // setting Key or IV throws. The same string must therefore be given when
                // decrypting.
                desCrypto.Key = Encoding.ASCII.GetBytes(sKey);
                desCrypto.IV = Encoding.ASCII.GetBytes(sKey);

                ICryptoTransform desencrypt = desCrypto.CreateEncryptor();
                CryptoStream cryptostream = new CryptoStream(fsEncrypted,
                                                  desencrypt,
                                                  CryptoStreamMode.Write);

                byte[] bytearrayinput = new byte[4096];
                int bytesRead;

                // The last Read returns 0, writes nothing and ends the loop, so an empty input
                // still yields a single padded block.
                do
                {
                    bytesRead = fsInput.Read(bytearrayinput, 0, bytearrayinput.Length);
                    cryptostream.Write(bytearrayinput, 0, bytesRead);
                }
                while (bytesRead != 0);

                // Closing writes the final padded block, without which the output would be cut
                // short. It also closes fsEncrypted.
                cryptostream.Close();
            }
        }

        /// <summary>
        /// Метод расшифровки файла
        /// </summary>
        /// <param name="sInputFilename">Путь к зашифрованному файлу</param>
        /// <param name="sOutputFilename">Путь к расшифрованному файлу</param>
        /// <param name="sKey">Ключ</param>
        public static void DecryptFile(string[] sInputFilename, string sOutputFilename, string sKey)
        {
            DESCryptoServiceProvider desCryptoProvider;
            desCryptoProvider = new DESCryptoServiceProvider();

            desCryptoProvider.Key = Encoding.ASCII.GetBytes(sKey);
            desCryptoProvider.IV = Encoding.ASCII.GetBytes(sKey);

            // Every part gets its own decryptor and is read to its end, so each part must be a
            // complete encrypted stream with its own padding. Append mode joins the parts in array
            // order and keeps anything the output file already held.
            foreach (string item in sInputFilename)
            {
                using (FileStream fsread = new FileStream(item,FileMode.Open,FileAccess.Read))
                {
                    using (FileStream fsDecrypted = new FileStream(sOutputFilename,
                                           FileMode.Append,
                                           FileAccess.Write))
                    {
                        using (ICryptoTransform desdecrypt = desCryptoProvider.CreateDecryptor())
                        using (CryptoStream cryptostreamDecr = new CryptoStream(fsread,
                                               desdecrypt,
                                               CryptoStreamMode.Read))
                        {
                            int bytesRead;
                            byte[] fsReadbytearray = new byte[0x1000];
                            do
                            {
                                bytesRead = cryptostreamDecr.Read(fsReadbytearray, 0, fsReadbytearray.Length);
                                fsDecrypted.Write(fsReadbytearray, 0, bytesRead);
                            }
                            while (bytesRead != 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Метод расшифровки файла
        /// </summary>
        /// <param name="sInputFilename">Путь к зашифрованному файлу</param>
        /// <param name="sOutputFilename">Путь к расшифрованному файлу</param>
        /// <param name="sKey">Ключ</param>
        public static void DecryptFile(string sInputFilename, string sOutputFilename, string sKey)
        {
            DESCryptoServiceProvider desCryptoProvider;

            desCryptoProvider = new DESCryptoServiceProvider();

            // UTF8 gives the same bytes as ASCII for keys from GenerateKey, since all their
            // characters are below 0x80.
            desCryptoProvider.Key = Encoding.UTF8.GetBytes(sKey);
            desCryptoProvider.IV = Encoding.UTF8.GetBytes(sKey);

            using (FileStream fsread = new FileStream(sInputFilename,
                                        FileMode.Open,
                                        FileAccess.Read))
            using (FileStream fsDecrypted = new FileStream(sOutputFilename,
                                           FileMode.Create,
                                           FileAccess.Write))
            {
                ICryptoTransform desdecrypt = desCryptoProvider.CreateDecryptor();
                CryptoStream cryptostreamDecr = new CryptoStream(fsread,
                                       desdecrypt,
                                       CryptoStreamMode.Read);
                int bytesRead;
                byte[] fsReadbytearray = new byte[0x1000];

                do
                {
                    bytesRead = cryptostreamDecr.Read(fsReadbytearray, 0, fsReadbytearray.Length);
                    fsDecrypted.Write(fsReadbytearray, 0, bytesRead);
                }
                while (bytesRead != 0);

                // Closing the stream lets the decryptor finish and check the padding of the last
                // block.
                cryptostreamDecr.Close();
            }
        }

        /// <summary>
        /// Расшифровка содержимого папки
        /// </summary>
        /// <param name="decryptionfilepath">папка с файлами</param>
        /// <param name="sKey">ключ</param>
        public static void DecryptFileRecursive(DirectoryInfo decryptionfilepath,string sKey)
        {
            //подпапки
            DirectoryInfo[] Folders = decryptionfilepath.GetDirectories();
            // Subfolders are handled first, depth first, before the files of this folder.
            for (int i = 0; i < Folders.Length; i++)
            {
                DecryptFileRecursive(Folders[i],sKey);
            }

            // This list is taken before any output is written, so decrypted files created in this
            // folder are not picked up again by the loop.
            FileInfo[] decrFiles = decryptionfilepath.GetFiles();//список файлов
            // Parts must stand side by side in name order; Windows lists them so, Mono in the file system's order.
            Array.Sort(decrFiles, (a, b) => string.CompareOrdinal(a.Name, b.Name));
            string[] sourcefiles = null;//пути фалов для слияния
            List<string> listfiles = new List<string>();//коллекция файлов со сходными именами

            //сравнивает соседние файлы в папке и если префиксы входят в коллекцию то расшифровывает
            for (int i = 0; i < decrFiles.Length; i++)
            {
                if (i != decrFiles.Length - 1)
                {
                    // Files are grouped when their full paths match after the last four characters
                    // are dropped, for example "a.txt.001" and "a.txt.002" both reduce to "a.txt"
                    // and join one group.
                    if (decrFiles[i + 1].FullName.Remove(decrFiles[i + 1].FullName.Length - 4) == decrFiles[i].FullName.Remove(decrFiles[i].FullName.Length - 4))
                    {
                        listfiles.Add(decrFiles[i].FullName);
                    }
                    else
                    {
                        listfiles.Add(decrFiles[i].FullName);
                        sourcefiles = listfiles.ToArray();
                        // The group ends when the next file's reduced path differs. Its parts are
                        // decrypted into the reduced path, for example "a.txt", and the list
                        // starts over for the next group.
                        DecryptFile(sourcefiles, (decrFiles[i].FullName).Remove(decrFiles[i].FullName.Length - 4), sKey);
                        listfiles = new List<string>();
                        //удаление частей файлов после расшифровки
                        foreach (string item in sourcefiles)
                        {
                            // A part is deleted only after the whole group has been decrypted,
                            // since a failure inside DecryptFile throws before this point is
                            // reached.
                            File.Delete(item);
                        }
                    }
                }
                else
                {
                    // The last file always closes the current group, because no following file
                    // remains to compare with.
                    listfiles.Add(decrFiles[i].FullName);
                    sourcefiles = listfiles.ToArray();
                    DecryptFile(sourcefiles, (decrFiles[i].FullName).Remove(decrFiles[i].FullName.Length - 4), sKey);
                    //удаление частей файлов после расшифровки
                    foreach (string item in sourcefiles)
                    {
                        File.Delete(item);
                    }
                }
            }
        }
    }
}
