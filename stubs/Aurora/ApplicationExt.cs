// Stand-in for the device framework's application settings (Aurora.ApplicationExt).
namespace Aurora
{
    public static class ApplicationExt
    {
        /// <summary>
        /// Folder of the machine's data: settings files and _config_device/.
        /// </summary>
        public static string DataPath { get; set; }
    }
}
