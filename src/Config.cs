/*
 * Holds the program's settings in three groups: AppControl for the tuner app, OBSControl for the
 * recorder and HTTPControl for the web interface. Config owns the three groups and passes them to
 * the controllers. Each setter stores its value and then raises its change delegate so listeners
 * can follow. The string overloads parse parameter text and, on bad input, log the problem and
 * keep the previous value. Config fills the groups with built-in defaults on construction and can
 * write the current values back in the key=value format App parses at startup.
 */
using System;
using System.IO;
using System.Reflection;

namespace UWPAppTuner
{
    public class Config
    {
        private static readonly Logger log = Logger.GetLogger("Config");

        /// <summary>
        /// Both default files sit in the folder of the entry assembly, not in the working
        /// directory.
        /// </summary>
        public static readonly string DEFAULT_CONFIG_FILE = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\config.ini";
        public static readonly string DEFAULT_LOG_FILE = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\UWPAppTuner.log";
        public static readonly string HDHR_WINDOW_CAPTION = "HDHomeRun";
        public static readonly string HDHR_APP = @"EF712BA7.HDHomeRunDVR_23nna27hyxhag!App";
        public static readonly int HDHR_DEFAULT_FULL_HEIGHT = 1080;
        public static readonly int HDHR_DEFAULT_FULL_WIDTH = 1920;
        public static readonly int HDHR_DEFAULT_RETRY = 20;
        public static readonly AppWindowState HDHR_DEFAULT_APP_RESIZE = AppWindowState.FullScreen;
        public static readonly String HDHR_DEFAULT_CHANNEL = "1";

        public static readonly String OBS_EXE_PATH = "C:\\Program Files\\obs-studio\\bin\\64bit\\obs64.exe";
        public static readonly String OBS_WEB_SOCKET_PORT = "127.0.0.1:4444";
        public static readonly String OBS_WEB_SOCKET_PASSWORD = "";

        public static readonly String HTTP_DEFAULT_PORT = "63236";

        public AppControl HDHR { get; private set; }
        public OBSControl OBS { get; private set; }
        public HTTPControl HTTP { get; private set; }

        public bool Minimize { get; set; }

        public Config()
        {
            HDHR = new AppControl("HDHR");
            OBS = new OBSControl("OBS");
            HTTP = new HTTPControl("HTTP");

            // Defaults are applied through the setters, so the same validation rules hold for them
            // and their change delegates fire; none are attached yet during construction.
            ResetDefaults();
        }

        public void ResetDefaults()
        {

            // Minimize and the two Enabled flags are not touched here, so they keep their current
            // values.
            HDHR.SetApp(HDHR_APP);
            HDHR.SetCaption(HDHR_WINDOW_CAPTION);
            HDHR.SetFullHeight(HDHR_DEFAULT_FULL_HEIGHT);
            HDHR.SetFullWidth(HDHR_DEFAULT_FULL_WIDTH);
            HDHR.SetAppWindowState(HDHR_DEFAULT_APP_RESIZE);
            HDHR.SetRetry(HDHR_DEFAULT_RETRY);
            HDHR.SetChannel(HDHR_DEFAULT_CHANNEL);

            OBS.SetExecutable(OBS_EXE_PATH);
            OBS.SetWebSocket(OBS_WEB_SOCKET_PORT);
            OBS.SetWebSocketPassword(OBS_WEB_SOCKET_PASSWORD);

            HTTP.SetHttpPort(HTTP_DEFAULT_PORT);
        }

        public Boolean Save()
        {
            return Save(DEFAULT_CONFIG_FILE);
        }

        public Boolean Save(String fileName)
        {
            // Fifteen slots: two comment lines plus thirteen key=value lines, one for each key
            // listed in this method. Adding a key means growing this array.
            String[] lines = new String[15];


            int index = 0;

            lines[index++] = "# Command line parameters override this file.";
            lines[index++] = "# Use the parameter --config=path\\to\\config.ini To load custom configuration files";

            // Booleans and the window state are lowercased; for example, FullScreen is written as
            // fullscreen. The case-insensitive window state parser and the EndsWith("true") checks
            // in App both accept these values.
            lines[index++] = "minimize=" + this.Minimize.ToString().ToLower();
            lines[index++] = "app=" + HDHR.App;
            lines[index++] = "caption=" + HDHR.Caption;
            lines[index++] = "height=" + HDHR.FullHeight;
            lines[index++] = "width=" + HDHR.FullWidth;
            lines[index++] = "app-resize=" + HDHR.AppWindowState.ToString().ToLower();
            lines[index++] = "channel=" + HDHR.Channel;

            lines[index++] = "http=" + HTTP.Enabled.ToString().ToLower();
            lines[index++] = "http-port=" + HTTP.HttpPort;

            lines[index++] = "obs-enable=" + OBS.Enabled.ToString().ToLower();
            lines[index++] = "obs-exe=" + OBS.Executable;
            lines[index++] = "obs-socket=" + OBS.WebSocket;
            lines[index++] = "obs-password=" + OBS.WebSocketPassword;


            try
            {
                // WriteAllLines replaces the whole file. Failures are logged and return false
                // instead of throwing.
                File.WriteAllLines(fileName, lines, System.Text.Encoding.UTF8);
            }
            catch (Exception e)
            {
                log.error("Unable to write config file '" + fileName + "' " + e.ToString());
                return false;
            }

            log.info("Saved configuration to " + fileName);

            return true;
        }
    }

    /// <summary>
    /// Settings for the tuner app. Height, width and retry must be positive. The delegates are
    /// public fields raised after each accepted change, with numbers passed as strings.
    /// </summary>
    public class AppControl
    {
        private Logger log;

        public String App { get; private set; }
        public String Caption { get; private set; }
        public int FullHeight { get; private set; }
        public int FullWidth { get; private set; }
        public AppWindowState AppWindowState { get; private set; }
        public int Retry { get; private set; }
        public String Channel { get; private set; }

        public EventHandler<String> AppChanged;
        public EventHandler<String> CaptionChanged;
        public EventHandler<String> FullHeightChanged;
        public EventHandler<String> FullWidthChanged;
        public EventHandler<AppWindowState> AppResizeChanged;
        public EventHandler<String> RetryChanged;
        public EventHandler<String> ChannelChanged;

        public AppControl(String AppName)
        {
            log = Logger.GetLogger("Config." + AppName);
        }

        public void SetApp(String app)
        {
            this.App = app;
            AppChanged?.Invoke(this, app);
        }

        public void SetCaption(String caption)
        {
            this.Caption = caption;
            CaptionChanged?.Invoke(this, caption);
        }

        /// <summary>
        /// Parse failures, such as abc or a value beyond the int range, are logged and the old
        /// height is kept. Valid text goes on to the int overload for the range check.
        /// </summary>
        public void SetFullHeight(String height)
        {
            try
            {
                SetFullHeight(Int32.Parse(height));
            }
            catch (Exception)
            {
                log.error("Cannot parse '" + height + "', using " + this.FullHeight);
                return;
            }
        }

        public void SetFullHeight(int height)
        {
            // Zero and negative values are rejected without raising FullHeightChanged; for
            // example, -1 leaves the default 1080 in place.
            if (height <= 0)
            {
                log.error("Full screen height cannot be <= 0. '" + height.ToString() + "', using " + this.FullHeight);
                return;
            }
            this.FullHeight = height;
            FullHeightChanged?.Invoke(this, height.ToString());
        }

        public void SetFullWidth(String width)
        {
            try
            {
                SetFullWidth(Int32.Parse(width));
            }
            catch (Exception)
            {
                log.error("Cannot parse: '" + width + "', using " + this.FullWidth);
                return;
            }
        }

        public void SetFullWidth(int width)
        {
            if (width <= 0)
            {
                log.error("Full screen width cannot be <= 0. '" + width.ToString() + "', using " + this.FullWidth);
                return;
            }
            this.FullWidth = width;
            FullWidthChanged?.Invoke(this, width.ToString());
        }

        public void SetAppWindowState(String windowState)
        {
            // Matching ignores case and accepts the two-word spellings, so "full screen",
            // FullScreen and fullscreen all select FullScreen. Resize and Maximize each have one
            // spelling.
            if(windowState.Equals("NoResize", StringComparison.OrdinalIgnoreCase) || windowState.Equals("No Resize", StringComparison.OrdinalIgnoreCase))
            {
                SetAppWindowState(AppWindowState.NoResize);
                return;
            }
            else if (windowState.Equals("FullScreen", StringComparison.OrdinalIgnoreCase) || windowState.Equals("Full Screen", StringComparison.OrdinalIgnoreCase))
            {
                SetAppWindowState(AppWindowState.FullScreen);
                return;
            }
            else if (windowState.Equals("Resize", StringComparison.OrdinalIgnoreCase))
            {
                SetAppWindowState(AppWindowState.Resize);
                return;
            }
            else if (windowState.Equals("Maximize", StringComparison.OrdinalIgnoreCase))
            {
                SetAppWindowState(AppWindowState.Maximize);
                return;
            }
            else
            {
                // Unknown names are logged and keep the current state without raising
                // AppResizeChanged.
                log.error("Cannot parse: '" + windowState + "', using " + this.AppWindowState);
                return;
            }
        }

        public void SetAppWindowState(AppWindowState windowState)
        {
            this.AppWindowState = windowState;
            AppResizeChanged?.Invoke(this, windowState);
        }

        public void SetRetry(String retry)
        {
            try
            {
                SetRetry(Int32.Parse(retry));
            }
            catch (Exception)
            {
                log.error("Cannot parse '" + retry + "', using " + this.Retry);
                return;
            }
        }

        public void SetRetry(int retry)
        {
            if (retry <= 0)
            {
                log.error("Retry cannot be <= 0. '" + retry.ToString() + "', using " + this.Retry);
                return;
            }
            this.Retry = retry;
            RetryChanged?.Invoke(this, retry.ToString());
        }

        public void SetChannel(String channel)
        {
            this.Channel = channel;
            ChannelChanged?.Invoke(this, channel);
        }
    }

    public class OBSControl
    {
        private Logger log;

        public Boolean Enabled { get; private set; }
        public String Executable { get; private set; }
        public String WebSocket { get; private set; }
        public String WebSocketPassword { get; private set; }

        public EventHandler<Boolean> EnabledChanged;
        public EventHandler<String> ExecutableChanged;
        public EventHandler<String> WebSocketPortChanged;
        public EventHandler<String> WebSocketPasswordChanged;

        public Boolean IsWebSocketPasswordSet { get
            {
                return WebSocketPassword != null && WebSocketPassword.Length > 0;
            }
        }

        public Boolean IsWebSocketRemote
        {
            get
            {
                return !WebSocket.StartsWith("localhost:") && !WebSocket.StartsWith("127.0.0.1:");
            }
        }

        public OBSControl(String AppName)
        {
            log = Logger.GetLogger("Config." + AppName);
        }

        public void SetEnabled(Boolean enabled)
        {
            this.Enabled = enabled;
            EnabledChanged?.Invoke(this, enabled);
        }

        public void SetExecutable(String executable)
        {
            this.Executable = executable;
            ExecutableChanged?.Invoke(this, executable);
        }

        public void SetWebSocket(String socket)
        {
            try
            {
                String value = socket;

                int x;
                if(int.TryParse(socket, out x))
                {
                    value = "127.0.0.1:" + socket;
                }

                String[] split = value.Split(':');
                if(split.Length != 2)
                {
                    log.error("'" + socket + "' does not match format hostname:port, using " + this.WebSocket);
                    return;
                }
                // A port that is not a number throws here and is handled by the outer catch. Zero
                // and negative ports are rejected.
                if(Int32.Parse(split[1]) <= 0)
                {
                    log.error("'" + socket + "' port is <= 0, using " + this.WebSocket);
                    return;
                }
                if(split[0] != "localhost" && split[0] != "127.0.0.1")
                {
                    // Hosts other than the two loopback names must resolve through DNS at this
                    // point, which blocks the caller during the lookup.
                    try
                    {
                        System.Net.Dns.GetHostEntry(split[0]);
                    }
                    catch (Exception e)
                    {
                        log.error("'" + socket + "' does not resolve to an IP address, using " + this.WebSocket + " " + e.ToString());
                        return;
                    }
                }

                // Reached only after every check passes, so the stored value always has the
                // host:port form.
                this.WebSocket = value;
                WebSocketPortChanged?.Invoke(this, value);
            }
            catch (Exception)
            {
                log.error("Cannot parse '" + socket + "', using " + this.WebSocket);
                return;
            }
        }

        public void SetWebSocketPassword(String password)
        {
            this.WebSocketPassword = password;
            WebSocketPasswordChanged?.Invoke(this, password);
        }
    }

    /// <summary>
    /// Settings for the built-in web interface. The port follows the same parse-then-range-check
    /// pattern as the numeric AppControl values.
    /// </summary>
    public class HTTPControl
    {
        private Logger log;

        public Boolean Enabled { get; private set; }
        public int HttpPort { get; private set; }

        public EventHandler<Boolean> EnabledChanged;
        public EventHandler<int> HttpPortChanged;

        public HTTPControl(String AppName)
        {
            log = Logger.GetLogger("Config." + AppName);
        }

        public void SetEnabled(Boolean enabled)
        {
            this.Enabled = enabled;
            EnabledChanged?.Invoke(this, enabled);
        }

        /// <summary>
        /// Example: 8080 stores 8080 and raises HttpPortChanged, while x logs the error and keeps
        /// the previous port.
        /// </summary>
        public void SetHttpPort(String port)
        {
            try
            {
                SetHttpPort(Int32.Parse(port));
            }
            catch (Exception)
            {
                log.error("Cannot parse '" + port + "', using " + this.HttpPort);
                return;
            }
        }

        public void SetHttpPort(int port)
        {
            if (port <= 0)
            {
                log.error("HTTP port cannot be <= 0. '" + port.ToString() + "', using " + this.HttpPort);
                return;
            }
            this.HttpPort = port;
            HttpPortChanged?.Invoke(this, port);
        }
    }
}
