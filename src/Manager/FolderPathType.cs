/*
 * Folder kinds. NONE is -1, so the zero value is FOLDER_PATH_TYPE_IMPROT.
 */
namespace iAnyGo.Manager
{
    public enum FolderPathType
    {
        FOLDER_PATH_TYPE_NONE = -1,
        FOLDER_PATH_TYPE_IMPROT,
        FOLDER_PATH_TYPE_DOWNLOAD,
        FOLDER_PATH_TYPE_FIRMCACHE,
        FOLDER_PATH_TYPE_BACKUP
    }
}
