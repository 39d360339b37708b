/*
 * Kinds of synced folder, numbered from Contacts at 0, with None at -1. The upper-case and
 * service-named entries are aliases, so GENERAL, FILE and CUSTOM_FOLDER all equal Custom (8).
 */
namespace Plugin
{
    public enum FolderType
    {
        Calendar = 1,
        Contacts = 0,
        Custom = 8,
        Document = 3,
        Favorites = 4,
        None = -1,
        Music = 5,
        Pictures = 6,
        Task = 2,
        Videos = 7,
        CONTACTS = Contacts,
        CALENDAR = Calendar,
        TASKS = Task,
        CAMERA = Pictures,
        CUSTOM_FOLDER = Custom,
        GENERAL = Custom,
        FILE = Custom,
        Documents = Document,
        Picasa = Pictures,
        Youtube = Videos
    }
}
