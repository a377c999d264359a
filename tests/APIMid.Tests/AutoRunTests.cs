/*
 * Exercises AutoRun against the real Run key of the current user: it sets an entry, reads it back
 * through the registry API, then deletes it twice, the second time with nothing left to delete.
 */
using APIMid.Utils;
using Microsoft.Win32;
using Xunit;

namespace APIMid.Tests
{
    public class AutoRunTests
    {
        private const string Name = "APIMid.Tests.AutoRun";

        [Fact]
        public void RunWhenStart_SetsAndDeletesTheRunEntry()
        {
            AutoRun.RunWhenStart(true, Name, @"C:\Program Files\APIMid\APIMid.exe");
            // The stored value is the path wrapped in double quotes, so a path with spaces reads
            // as one command.
            Assert.Equal("\"C:\\Program Files\\APIMid\\APIMid.exe\"", ReadEntry());

            AutoRun.RunWhenStart(false, Name, @"C:\Program Files\APIMid\APIMid.exe");
            Assert.Null(ReadEntry());

            // Turning it off again, with no entry left, is not an error.
            AutoRun.RunWhenStart(false, Name, @"C:\Program Files\APIMid\APIMid.exe");
        }

        private static object ReadEntry()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                // OpenSubKey gives null when the key is absent, and GetValue gives null for a
                // missing name, which the deletion check relies on.
                return key == null ? null : key.GetValue(Name);
            }
        }
    }
}
