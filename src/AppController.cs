/*
 * Drives the tuner app through WindowHelpers, using the values held in an AppControl, and keeps
 * the app running while a channel is being watched. SetChannel stops any running monitor thread,
 * tunes the app, then starts a new MonitorApp thread that relaunches the app when its process
 * disappears. IsStopped is the flag shared between callers and that thread. StopApp and Close join
 * the thread before acting, while Stop only raises the flag. The class also creates and removes a
 * Startup folder shortcut that launches this program minimized.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UWPAppTuner
{
    public class AppController
    {
        private static Logger log = Logger.GetLogger("Controller");
        public AppControl Config { get; private set; } 
        /// <summary>
        /// Only one monitor thread is kept, and SetChannel joins the previous one before starting
        /// another.
        /// </summary>
        private Thread monitorThread = null;

        /// <summary>
        /// Updated only when WindowHelpers.SetChannel reports success, from either the caller's
        /// thread or the monitor thread. LastChannelChanged is raised on that same thread.
        /// </summary>
        public String LastChannel { get; private set; }

        public EventHandler<String> LastChannelChanged;

        public Boolean IsStopped { get; private set; }

        private static readonly String STARTUP_SHORTCUT = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + @"\UWP App Tuner (Startup).lnk";
        private static readonly String STARTUP_SHORTCUT_PATH = Assembly.GetEntryAssembly().Location;
        /// <summary>
        /// Application_Startup strips the leading --, so this argument becomes minimize=true.
        /// </summary>
        private static readonly String STARTUP_SHORTCUT_PARAMETERS = "--minimize=true";

        public AppController(AppControl config)
        {
            this.Config = config;
            this.LastChannel = "2";
            this.IsStopped = true;
        }

        public void LaunchApp()
        {
            WindowHelpers.LaunchApp(Config.App);
        }

        public Boolean SelectApp()
        {
            return WindowHelpers.FocusWindowByCaption(Config.Caption);
        }

        public void FullScreenApp()
        {
            WindowHelpers.SetAppSize(Config.Caption, Config.FullWidth, Config.FullHeight,  Config.AppWindowState);
        }

        public void SetChannel(String channel)
        {
            // Setting the flag before Join makes the monitor loop exit. Join can wait up to about
            // one second because the loop sleeps that long between checks.
            IsStopped = true;
            if (monitorThread != null)
            {
                monitorThread.Join();
                monitorThread = null;
            }

            // The channel is stored in the config even when tuning fails, so a later Save keeps
            // it.
            Config.SetChannel(channel);
            if(WindowHelpers.SetChannel(Config.App, Config.Caption, Config.Retry, Config.FullWidth, Config.FullHeight, Config.AppWindowState, channel))
            {
                LastChannel = channel;
                LastChannelChanged?.Invoke(this, channel);
            }

            IsStopped = false;
            // The new thread gets the channel as its argument and relaunches with that value, not
            // with Config.Channel.
            monitorThread = new Thread(MonitorApp);

            // Kick off a new thread asynchronously
            monitorThread.Start(channel);
        }

        private void MonitorApp(object o)
        {
            log.info("Monitoring HDHomeRunView app.");

            String channel = (String) o;
            // Polls once a second; the loop ends at the first check after IsStopped becomes true.
            while (!IsStopped)
            {
                //HDHomeRunView will frequently have to be restarted after being closed and reopened
                //or after the resolution changes
                if (Process.GetProcessesByName("HDHomeRunView").Length == 0)
                {
                    log.info("Relaunching HDHomeRunView app.");

                    if(WindowHelpers.SetChannel(Config.App, Config.Caption, Config.Retry, Config.FullWidth, Config.FullHeight, Config.AppWindowState, channel))
                    {
                        LastChannel = channel;
                        LastChannelChanged?.Invoke(this, channel);
                    }
                }

                Thread.Sleep(1000);
            }
        }

        public void Stop()
        {
            // Does not join the monitor thread, so the thread may finish one more check after this
            // method returns.
            IsStopped = true;
        }

        public void StopApp()
        {
            IsStopped = true;
            if (monitorThread != null)
            {
                monitorThread.Join();
                monitorThread = null;
            }

            WindowHelpers.StopPlayback(Config.Caption);
        }

        public void Close()
        {
            IsStopped = true;
            if (monitorThread != null)
            {
                monitorThread.Join();
                monitorThread = null;
            }
            WindowHelpers.ForceCloseApp("HDHomeRunView");
        }

        public Boolean StartupShortcutExists()
        {
            return File.Exists(STARTUP_SHORTCUT);
        }

        public void CreateStartupShortcut()
        {
            try
            {
                var wsh = new IWshRuntimeLibrary.WshShell();
                var shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(STARTUP_SHORTCUT);

                shortcut.Description = "Launches UWP Add Tuner at user logon.";
                shortcut.TargetPath = STARTUP_SHORTCUT_PATH;
                shortcut.Arguments = STARTUP_SHORTCUT_PARAMETERS;
                shortcut.Save();

                log.info("Created shortcut: " + STARTUP_SHORTCUT);
            }
            catch (Exception e)
            {
                log.error("Unable to create shortcut '" + STARTUP_SHORTCUT +"': " + e.ToString());
            }
        }

        public void RemoveStartupShortcut()
        {
            try
            {
                // File.Delete does not throw for a missing file, so the info line is logged even
                // when no shortcut existed.
                File.Delete(STARTUP_SHORTCUT);
                log.info("Removed shortcut: " + STARTUP_SHORTCUT);
            }
            catch(Exception e)
            {
                log.error("Unable to remove shortcut '" + STARTUP_SHORTCUT + "': " + e.ToString());
            }
        }


    }
}
