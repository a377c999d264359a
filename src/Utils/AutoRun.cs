using Microsoft.Win32;

namespace APIMid.Utils
{
    /// <summary>
    /// Runs the program when the user logs on
    /// </summary>
    class AutoRun
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// run sets name to the quoted path under the current user's Run key; otherwise the
        /// entry is deleted.
        /// </summary>
        public static void RunWhenStart(bool run, string name, string path)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (run)
                {
                    key.SetValue(name, "\"" + path + "\"");
                }
                else
                {
                    key.DeleteValue(name, false);
                }
            }
        }
    }
}
