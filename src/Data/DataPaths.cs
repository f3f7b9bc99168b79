/*
 * Holds process-wide static path and language strings. Each starts empty and none is assigned
 * here, so a reader sees empty text until some other code sets it.
 */
namespace MyDock.Data {
    public class DataPaths {
        public DataPaths() { }

        public static string CurrentFolder = "";
        public static string COMMON_DATA = "";
        public static string COMMON_DATA_SHORTCUTS = "";
        public static string COMMON_DATA_SHORTCUTS_SAMPLE = "";
        public static string COMMON_DATA_ADDLDEFAULTSHORTCUTS = "";
        public static string USER_DATA = "";
        public static string USER_DATA_ADDLDEFAULTSHORTCUTS = "";
        public static string USERDOCUMENTS = "";
        public static string USERDOCUMENTS_BACKUPS = "";
        public static string LanguageUsing = "";
    }
}
