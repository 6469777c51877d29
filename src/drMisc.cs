using System.Windows.Forms;

namespace DRouter {
    /// <summary>
    /// Shared settings and message boxes.
    /// </summary>
    static class drMisc {
        // Licence check: an unregistered copy saves only its first condition
        public static readonly bool registeredVersion = false;

        // Rename options, as shown in the condition list and saved in the option file
        public const string RENAME_OPTION_INCREMENTAL = "Incremental";
        /// <summary>
        /// These exact strings are compared with ordinal Equals when renaming and are read back
        /// from the option file. Changing them alters how saved conditions rename.
        /// </summary>
        public const string RENAME_OPTION_DATETIME = "Date and time";

        public static string msgFolderNotExist = "The folder does not exist.";

        public static void displayInfoMessage(string message) {
            MessageBox.Show(message, "Download Router", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void displayErrorMessage(string message) {
            MessageBox.Show(message, "Download Router", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
