using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;

namespace UWPAppTuner
{
    /// <summary>
    /// The remote control over HTTP. It follows its config section: enabling starts listening,
    /// disabling stops it, and a new port while listening moves it. Requests are answered one at a
    /// time, in order, on one thread.
    /// </summary>
    public class WebController
    {
        private static Logger log = Logger.GetLogger("WebController");
        public HTTPControl Config { get; private set; }
        private readonly AppController appController;
        private readonly OBSController obsController;
        private readonly object syncLock = new object();
        private HttpListener listener = null;

        public EventHandler<Boolean> Started;

        public Boolean IsListening
        {
            get
            {
                HttpListener current = listener;
                return current != null && current.IsListening;
            }
        }

        public WebController(AppController appController, OBSController obsController, HTTPControl config)
        {
            this.appController = appController;
            this.obsController = obsController;
            this.Config = config;

            Config.EnabledChanged += Config_EnabledChanged;
            Config.HttpPortChanged += Config_HttpPortChanged;
        }

        private void Config_EnabledChanged(object sender, Boolean enabled)
        {
            if (enabled)
            {
                Start();
            }
            else
            {
                Stop();
            }
        }

        private void Config_HttpPortChanged(object sender, int port)
        {
            lock (syncLock)
            {
                if (IsListening)
                {
                    Start();
                }
            }
        }

        /// <summary>
        /// Starts listening on the configured port, stopping an earlier listener first.
        /// </summary>
        private void Start()
        {
            lock (syncLock)
            {
                Stop();

                String prefix = "http://+:" + Config.HttpPort + "/";
                HttpListener started = new HttpListener();
                try
                {
                    started.Prefixes.Add(prefix);
                    started.Start();
                }
                catch (Exception e)
                {
                    log.error("Unable to start the web server on '" + prefix + "' " + e.ToString());
                    started.Close();
                    return;
                }

                listener = started;
                Thread serveThread = new Thread(Serve);
                serveThread.IsBackground = true;
                serveThread.Start(started);

                log.info("Web server listening on " + prefix);
                Started?.Invoke(this, true);
            }
        }

        public void Stop()
        {
            lock (syncLock)
            {
                if (listener == null)
                {
                    return;
                }

                listener.Close();
                listener = null;

                log.info("Web server stopped.");
                Started?.Invoke(this, false);
            }
        }

        private void Serve(object o)
        {
            HttpListener current = (HttpListener)o;
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = current.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }

                try
                {
                    HandleRequest(context);
                }
                catch (Exception e)
                {
                    log.error("Unable to answer " + context.Request.Url + " " + e.ToString());
                }
            }
        }

        /// <summary>
        /// GET /channel/&lt;channel&gt; tunes and records, GET /stop stops both, GET /status changes
        /// nothing; each answers with the status.
        /// </summary>
        private void HandleRequest(HttpListenerContext context)
        {
            String path = context.Request.Url.AbsolutePath;
            log.info("Request: " + context.Request.HttpMethod + " " + path);

            int statusCode = 200;
            try
            {
                if (path.StartsWith("/channel/"))
                {
                    String channel = Uri.UnescapeDataString(path.Remove(0, "/channel/".Length));
                    if (channel.Length == 0)
                    {
                        statusCode = 400;
                    }
                    else
                    {
                        appController.SetChannel(channel);
                        if (obsController.Config.Enabled)
                        {
                            obsController.Record();
                        }
                    }
                }
                else if (path == "/stop")
                {
                    appController.StopApp();
                    if (obsController.Config.Enabled)
                    {
                        obsController.Stop();
                    }
                }
                else if (path != "/status")
                {
                    statusCode = 404;
                }
            }
            catch (Exception e)
            {
                log.error("Unable to handle " + path + " " + e.ToString());
                statusCode = 500;
            }

            String status = "channel=" + appController.LastChannel + "\r\n"
                + "stopped=" + appController.IsStopped.ToString().ToLower() + "\r\n"
                + "recording=" + obsController.IsRecording.ToString().ToLower() + "\r\n";
            byte[] body = Encoding.UTF8.GetBytes(status);

            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public Boolean EnableServerElevated()
        {
            return RunElevated("http add urlacl url=http://+:" + Config.HttpPort + "/ user=Everyone");
        }

        public Boolean DisableServerElevated()
        {
            return RunElevated("http delete urlacl url=http://+:" + Config.HttpPort + "/");
        }

        public Boolean EnableInboundPortElevated()
        {
            return RunElevated("advfirewall firewall add rule name=\"UWP App Tuner\" dir=in action=allow protocol=TCP localport=" + Config.HttpPort);
        }

        public Boolean DisableInboundPortElevated()
        {
            return RunElevated("advfirewall firewall delete rule name=\"UWP App Tuner\" protocol=TCP localport=" + Config.HttpPort);
        }

        /// <summary>
        /// Runs netsh as administrator, which shows the UAC prompt; a declined prompt is logged and
        /// answers false.
        /// </summary>
        private Boolean RunElevated(String arguments)
        {
            try
            {
                log.info("Running elevated: netsh " + arguments);
                ProcessStartInfo info = new ProcessStartInfo("netsh", arguments);
                info.Verb = "runas";
                info.UseShellExecute = true;
                using (Process process = Process.Start(info))
                {
                    process.WaitForExit();
                    log.info("netsh exited with " + process.ExitCode);
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                log.error("Unable to run netsh " + arguments + " " + e.ToString());
                return false;
            }
        }
    }
}
