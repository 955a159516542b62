/*
 * Starts the program. Application_Startup turns the raw arguments into key=value parameters, puts
 * the lines of a config file ahead of them and passes the combined list to ExecuteParameters.
 * ExecuteParameters builds a Config with its defaults and creates the controllers on its
 * sub-objects. It then applies each parameter in order through the matching setter, attaches the
 * log file writer and shows MainWindow modally. When that window closes, the web and app
 * controllers are stopped and the log writer is detached. An invalid parameter or an unreadable
 * config file shows a message box and shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace UWPAppTuner
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static Logger log = Logger.GetLogger("App");

        private void ExecuteParameters(string[] args)
        {
            // Stays the default unless a log= parameter names another file.
            string logFile = Config.DEFAULT_LOG_FILE;
            Config config = new Config();

            // AppController and OBSController keep the AppControl and OBSControl objects they are
            // given, so values that the loop below sets later still reach them.
            AppController appController = new AppController(config.HDHR);
            OBSController recorder = new OBSController(config.OBS);
            WebController web = new WebController(appController, recorder, config.HTTP);

            foreach (string param in args)
            {
                // The "--config=" entry is nulled out by Application_Startup rather than removed,
                // so null entries are expected here; blank config file lines are skipped too.
                if (String.IsNullOrWhiteSpace(param)) continue;
                // Parameters are applied in list order, so when a key appears twice the later
                // entry wins. Config file lines come first, which lets command-line values
                // override them. The boolean keys test EndsWith("true") case-sensitively, which
                // matches the lowercase values Config.Save writes.
                if (param.StartsWith("minimize="))
                {
                    config.Minimize = param.EndsWith("true");
                }
                else if (param.StartsWith("log="))
                {
                    logFile = param.Remove(0, "log=".Length);
                }
                else if (param.StartsWith("app="))
                {
                    string value = param.Remove(0, "app=".Length);
                    config.HDHR.SetApp(value);
                }
                else if (param.StartsWith("caption="))
                {
                    string value = param.Remove(0, "caption=".Length);
                    config.HDHR.SetCaption(value);
                }
                else if (param.StartsWith("height="))
                {
                    string value = param.Remove(0, "height=".Length);
                    // The string setters parse and validate the text. A bad value such as
                    // height=abc is logged and the previous value stays.
                    config.HDHR.SetFullHeight(value);
                }
                else if (param.StartsWith("width="))
                {
                    string value = param.Remove(0, "width=".Length);
                    config.HDHR.SetFullWidth(value);
                }
                else if (param.StartsWith("app-resize="))
                {
                    string value = param.Remove(0, "app-resize=".Length);
                    config.HDHR.SetAppWindowState(value);
                }
                else if (param.StartsWith("channel="))
                {
                    string value = param.Remove(0, "channel=".Length);
                    config.HDHR.SetChannel(value);
                }
                else if (param.StartsWith("http="))
                {
                    config.HTTP.SetEnabled(param.EndsWith("true"));
                }
                else if (param.StartsWith("http-port="))
                {
                    string value = param.Remove(0, "http-port=".Length);
                    config.HTTP.SetHttpPort(value);
                }
                else if (param.StartsWith("obs-enable="))
                {
                    config.OBS.SetEnabled(param.EndsWith("true"));
                }
                else if (param.StartsWith("obs-exe="))
                {
                    string value = param.Remove(0, "obs-exe=".Length);
                    config.OBS.SetExecutable(value);
                }
                else if (param.StartsWith("obs-socket="))
                {
                    string value = param.Remove(0, "obs-socket=".Length);
                    config.OBS.SetWebSocket(value);
                }
                else if (param.StartsWith("obs-password="))
                {
                    string value = param.Remove(0, "obs-password=".Length);
                    config.OBS.SetWebSocketPassword(value);
                }
                else if (!param.StartsWith("#"))
                {
                    // Lines starting with # are comments, such as the two header lines Config.Save
                    // writes. Any other unknown parameter stops startup here, before the log file
                    // writer is attached and before the window is shown.
                    log.fatal("Invalid parameter: --" + param);
                    MessageBox.Show("Invalid parameter: --" + param);
                    web.Stop();
                    Shutdown();
                    return;
                }
            }

            // The writer is attached after parsing because log= may change the file name.
            LoggerWriter writer = new LoggerWriter(logFile);
            Logger.LoggedEntry += writer.WriteLog;

            log.info("UWP App Tuner Started.");

            MainWindow window = new MainWindow(appController, recorder, web, config);
            log.info("Showing UI.");
            // ShowDialog blocks until the window closes, so the shutdown steps below run only
            // after the UI is gone.
            window.ShowDialog();

            log.info("Stopping WebControl.");
            web.Stop();

            log.info("Stopping AppControl.");
            appController.Stop();

            log.info("UWP App Tuner Closed.");
            // Flush waits a second so that log entries still queued on the thread pool can reach
            // the writer before it is detached.
            Logger.Flush();
            Logger.LoggedEntry -= writer.WriteLog;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Stays null unless a --config= argument or the default config file supplies a path.
            // With several --config= arguments, the last one wins.
            String location = null;
            string[] commandLine = new string[e.Args.Length];
            for (int i = 0; i < commandLine.Length; i++)
            {
                string param = e.Args[i];

                // Example: the arguments --config=a.ini --channel=5 give commandLine [null,
                // channel=5] and location a.ini. ExecuteParameters skips the null slot.
                if (param.StartsWith("--config="))
                {
                    commandLine[i] = null;
                    location = param.Remove(0, "--config=".Length);
                    continue;
                }
                else if (!param.StartsWith("--"))
                {
                    // Every other argument must start with --, which is stripped at the end of the
                    // loop. Returning here means ExecuteParameters never runs.
                    log.fatal("Invalid parameter: " + param);
                    MessageBox.Show("Invalid parameter: " + param);
                    Shutdown();
                    return;
                }
                commandLine[i] = param.Remove(0, 2);
            }

            // The default config file is used only when no --config= argument was given and the
            // file exists; otherwise only the command line is parsed.
            if (location == null && File.Exists(Config.DEFAULT_CONFIG_FILE))
            {
                location = Config.DEFAULT_CONFIG_FILE;
            }

            try
            {
                if (location != null)
                {
                    string[] configFileLines = File.ReadAllLines(location);
                    // Config file lines are copied first and command-line entries after them. For
                    // example, a file line channel=3 followed by the argument channel=5 ends with
                    // channel 5.
                    string[] parameters = new string[commandLine.Length + configFileLines.Length];

                    Array.Copy(configFileLines, 0, parameters, 0, configFileLines.Length);
                    Array.Copy(commandLine, 0, parameters, configFileLines.Length, commandLine.Length);

                    commandLine = parameters;
                }
            }
            catch (Exception ex)
            {
                // Covers a missing or unreadable file, including a --config= path that does not
                // exist, because no existence check is made for an explicit path.
                log.fatal("Unable to load '" + location + "' " + ex.ToString());
                MessageBox.Show("Unable to load '" + location + "'");
                Shutdown();
                return;
            }

            ExecuteParameters(commandLine);
        }
    }
}
