/*
 * Shared update state: the XML address, package and updater URLs, installed and offered versions,
 * and changelog text, filled in by the update-check window and read by later windows.
 */
namespace AppUpdater.UI.Helpers
{
    static class DARTUpdate
    {
        public static string urlUpdaterXml = "http://updates.example/update/update.xml";
        public static string urlDART = "";
        public static string urlUpdater = "";
        /// <summary>
        /// Read once from saved settings when the class is first used; later saves to the setting
        /// don't change this field.
        /// </summary>
        public static string currentVersion = Properties.Settings.Default.LastVersion;
        public static string currentUpdaterVersion = Properties.Settings.Default.LastUpdaterVersion;
        public static string newUpdaterVersion = "0";
        public static string newVersion = "0";
        public static string changelog = "0";
    }
}
