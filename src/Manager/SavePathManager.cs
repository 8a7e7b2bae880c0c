/*
 * Maps each folder kind to a subfolder of the program's folder and creates it on the way, so
 * callers can write into the returned path at once.
 */
using System;
using System.IO;

namespace iAnyGo.Manager
{
    public static class SavePathManager
    {
        /// <summary>
        /// The folder of each kind beside the program, created when missing.
        /// </summary>
        public static string GetSaveFolderPath(FolderPathType type, int index)
        {
            string name;
            switch (type)
            {
                case FolderPathType.FOLDER_PATH_TYPE_IMPROT:
                    name = "Import";
                    break;
                case FolderPathType.FOLDER_PATH_TYPE_DOWNLOAD:
                    name = "Download";
                    break;
                case FolderPathType.FOLDER_PATH_TYPE_FIRMCACHE:
                    name = "FirmwareCache";
                    break;
                case FolderPathType.FOLDER_PATH_TYPE_BACKUP:
                    name = "Backup";
                    break;
                default:
                    // Combining with an empty name leaves the base path, so an unlisted kind gives
                    // the program's folder itself.
                    name = string.Empty;
                    break;
            }
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
