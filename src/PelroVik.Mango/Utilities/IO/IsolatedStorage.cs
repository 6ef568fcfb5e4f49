/*
 * Reads, writes and deletes text files and folders in the application's isolated storage through
 * static helpers. Each call opens its own user store and disposes it, so no state is kept between
 * calls. Every method returns at once on a null or empty path and catches every exception, so
 * failures are silent: GetFile then gives an empty string and the others simply do nothing.
 * SaveFile creates the parent folder through CreateDirectory before writing.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;

namespace PelroVik.Mango.Utilities.IO
{
    public class IsolatedStorage
    {
        /// <summary>
        /// Returns null for a null or empty path, an empty string when the file is missing or
        /// reading fails, and otherwise the whole text.
        /// </summary>
        public static string GetFile(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
                return null;

            string retVal = String.Empty;

            // Get the isolated storage file reference for this application.
            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Test to see if the file exists
                    if (file.FileExists(filePath))
                    {
                        // Open the file and read it.
                        using (StreamReader streamReader = new StreamReader(file.OpenFile(filePath, FileMode.Open, FileAccess.Read)))
                        {
                            retVal = streamReader.ReadToEnd();
                            streamReader.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Writes contents in full, replacing any earlier file of that name.
        /// </summary>
        public static void SaveFile(string filePath, string contents)
        {
            if (String.IsNullOrEmpty(filePath))
                return;

            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // For a path like data/notes.txt the folder data is created first; a file at
                    // the root gives an empty folder name, which CreateDirectory ignores.
                    if (!file.DirectoryExists(Path.GetDirectoryName(filePath)))
                        CreateDirectory(Path.GetDirectoryName(filePath));

                    // Both branches open with FileMode.Create, so an existing file is truncated
                    // before writing.
                    if (file.FileExists(filePath))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(file.OpenFile(filePath, FileMode.Create, FileAccess.Write)))
                        {
                            streamWriter.Write(contents);
                            streamWriter.Close();
                        }
                    }
                    else
                    {
                        using (StreamWriter streamWriter = new StreamWriter(new IsolatedStorageFileStream(filePath, FileMode.Create, file)))
                        {
                            streamWriter.Write(contents);
                            streamWriter.Close();
                        }
                    }
                }


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A missing file is skipped without error.
        /// </summary>
        public static void DeleteFile(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
                return;

            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (file.FileExists(filePath))
                        file.DeleteFile(filePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// GetFileNames returns bare names, so each is joined back to the prepared folder path and
        /// deleted through DeleteFile.
        /// </summary>
        public static void DeleteAllFiles(string directoryPath)
        {
            if (String.IsNullOrEmpty(directoryPath))
                return;

            // Strips one leading slash and ensures a trailing one, so "/logs" becomes "logs/"
            // before listing and combining names.
            directoryPath = directoryPath.StartsWith("/") ? (directoryPath.Substring(1, directoryPath.Length - 1)) : directoryPath;
            directoryPath = directoryPath.EndsWith("/") ? (directoryPath) : directoryPath + "/";

            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Deletes only the files directly in this folder; subfolders and their files
                    // are left in place. The pattern names every file in the folder.
                    foreach (string nextFile in file.GetFileNames(directoryPath + "*"))
                        DeleteFile(Path.Combine(directoryPath, nextFile));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// IsolatedStorageFile.DeleteDirectory only removes an empty folder; for a folder that
        /// still has files it throws, which is caught here, so the folder must first be cleared,
        /// for example with DeleteAllFiles.
        /// </summary>
        public static void DeleteDirectory(string directoryPath)
        {
            if (String.IsNullOrEmpty(directoryPath))
                return;

            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (file.DirectoryExists(directoryPath))
                        file.DeleteDirectory(directoryPath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// SaveFile calls this with the parent folder of the file being written.
        /// </summary>
        public static void CreateDirectory(string directoryPath)
        {
            if (String.IsNullOrEmpty(directoryPath))
                return;

            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!file.DirectoryExists(directoryPath))
                        file.CreateDirectory(directoryPath);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
