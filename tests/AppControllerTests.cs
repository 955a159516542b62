/*
 * Checks two AppController behaviours on the real machine: creating and removing the startup
 * shortcut in the user's Startup folder, and Close ending a running viewing process and stopping
 * the monitor. The second test copies /bin/sleep under the name HDHomeRunView into a fresh temp
 * folder, so a long-lived process with that name exists. Its finally block kills that process and
 * deletes the folder, whatever the asserts did.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace UWPAppTuner.Tests
{
    public class AppControllerTests
    {
        [Fact]
        public void StartupShortcutIsCreatedAndRemoved()
        {
            AppController controller = new AppController(new Config().HDHR);
            // The expected path is built here on its own, so the test also pins the shortcut's
            // file name.
            String shortcut = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + @"\UWP App Tuner (Startup).lnk";

            controller.CreateStartupShortcut();
            Assert.True(controller.StartupShortcutExists());
            String text = File.ReadAllText(shortcut);
            // The .lnk is read as text, and the test only needs the entry assembly path and the
            // minimize argument to appear somewhere in its bytes.
            Assert.Contains(Assembly.GetEntryAssembly().Location, text);
            Assert.Contains("--minimize=true", text);

            controller.RemoveStartupShortcut();
            Assert.False(controller.StartupShortcutExists());
        }

        [Fact]
        public void CloseEndsTheViewingAppAndStopsTheMonitor()
        {
            String viewer = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "HDHomeRunView");
            Directory.CreateDirectory(Path.GetDirectoryName(viewer));
            File.Copy("/bin/sleep", viewer);
            Process app = Process.Start(viewer, "60");
            try
            {
                AppController controller = new AppController(new Config().HDHR);
                // A retry count of 1 keeps the failing tune attempt short.
                controller.Config.SetRetry(1);
                // Tuning fails without a window here, but the monitor starts either way.
                controller.SetChannel("5.1");
                Assert.False(controller.IsStopped);

                controller.Close();

                // Waits up to five seconds for Close to end the sleep process, which would
                // otherwise run for 60 seconds.
                Assert.True(app.WaitForExit(5000));
                Assert.True(controller.IsStopped);
            }
            finally
            {
                if (!app.HasExited)
                {
                    app.Kill();
                }
                Directory.Delete(Path.GetDirectoryName(viewer), true);
            }
        }
    }
}
