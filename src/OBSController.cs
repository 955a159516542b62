/*
 * Controls a local or remote OBS instance over its WebSocket, using the settings in an OBSControl.
 * Record and Stop first make sure OBS is running through Open, then connect with retries through
 * Connect, then start or stop recording. Close stops recording and, for a local instance, shuts
 * the process down. The single OBSWebsocket client is created lazily. Its recording state events
 * update IsRecording and are then passed on through RecordingStateChanged. Library error messages
 * for a recording that is already started or stopped are treated as that state rather than as
 * failures.
 */
using OBSWebsocketDotNet;
using OBSWebsocketDotNet.Types;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UWPAppTuner
{
    public class OBSController
    {
        private static Logger log = Logger.GetLogger("OBSHelper");
        public OBSControl Config { get; private set; }
        /// <summary>
        /// Created on the first Connect or Disconnect, so the state handler is subscribed exactly
        /// once.
        /// </summary>
        private OBSWebsocket obs;
        public Boolean IsRecording { get; private set; }

        public OBSController(OBSControl config)
        {
            this.Config = config;
        }

        public Boolean Open()
        {
            // A remote socket does not prevent the local launch below; the log line only reminds
            // the user that the remote instance must be running.
            if (Config.IsWebSocketRemote)
            {
                log.info("Open() Remote WebSocket in use, ensure the remote OBS instance is running.");
            }

            if (Config.Executable.Length == 0)
            {
                log.info("Open() No executable set, skipping opening OBS.");
                return true;
            }

            // A running obs64 process counts as success, so OBS is not started a second time.
            if (Process.GetProcessesByName("obs64").Length != 0)
            {
                return true;
            }

            try
            {
                log.warn("Starting OBS.");
                Process proc = new Process();
                proc.StartInfo.FileName = Config.Executable;
                proc.StartInfo.Arguments = "--minimize-to-tray";
                proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(Config.Executable);
                // Returns as soon as the process starts, when OBS may not accept connections yet;
                // the retries in Connect allow for this delay.
                proc.Start();
            }
            catch (Exception e)
            {
                log.error("Unable to start OBS using the path '" + Config.Executable + "' " + e.ToString());
                return false;
            }

            return true;
        }

        //Close OBS
        public Boolean Close()
        {
            if (Config.IsWebSocketRemote)
            {
                log.info("Close() Remote WebSocket in use, ensure the remote OBS instance is running.");
                //Connect to stop recording
                if (Connect(5))
                {
                    try
                    {
                        // The remote instance is never closed; only its recording is stopped. The
                        // method reports success even when the connection fails.
                        obs.StopRecording();
                    }
                    catch (Exception e)
                    {
                        // The library reports this case with an exception. It is mapped to the
                        // Stopped state so that IsRecording and listeners are updated anyway.
                        if (e.Message == "recording not active")
                        {
                            Obs_RecordingStateChanged(obs, OutputState.Stopped);
                            log.warn("Recording is already stopped. ");
                        }
                        else
                        {
                            log.error("Unable to stop recording. " + e.Message);
                        }
                    }
                }
                return true;
            }

            // quit
            if (Process.GetProcessesByName("obs64").Length != 0)
            {
                if (Connect(5))
                {
                    try
                    {
                        obs.StopRecording();
                    }
                    catch (Exception e)
                    {
                        if (e.Message == "recording not active")
                        {
                            Obs_RecordingStateChanged(obs, OutputState.Stopped);
                            log.warn("Recording is already stopped. ");
                        }
                        else
                        {
                            log.error("Unable to stop recording. " + e.Message);
                        }
                    }
                }

                // A graceful close is tried first, and a forced close only if that returns false.
                return WindowHelpers.CloseApp("obs64") || WindowHelpers.ForceCloseApp("obs64");
            }

            return true;
        }

        public Boolean Connect(int retry = 5)
        {
            if (obs == null)
            {
                obs = new OBSWebsocket();
                obs.RecordingStateChanged += Obs_RecordingStateChanged;
            }

            // retry-- > 0 gives exactly retry attempts; for example, 5 means up to five Connect
            // calls with 200 ms pauses. A value of zero or less makes no attempt and returns the
            // current connection state.
            while (retry-- > 0)
            {
                try
                {
                    log.warn("Connecting to OBS.");
                    obs.Connect("ws://" + Config.WebSocket, Config.WebSocketPassword);
                }
                catch (AuthFailureException e)
                {
                    // Authentication failures and error responses end the loop at once instead of
                    // using the remaining attempts.
                    log.error("Authentication failure. " + e.Message);
                    return false;
                }
                catch (ErrorResponseException e)
                {
                    log.error("Failed to connect. " + e.Message);
                    return false;
                }

                if (obs.IsConnected)
                {
                    break;
                }

                log.warn("Unable to connect to OBS. Will retry " + retry + " more time(s)");
                Thread.Sleep(200);
            }

            return obs.IsConnected;
        }

        public Boolean Disconnect()
        {
            // Creating the client here makes a Disconnect before any Connect do nothing except
            // return true.
            if (obs == null)
            {
                obs = new OBSWebsocket();
                obs.RecordingStateChanged += Obs_RecordingStateChanged;
            }

            if (obs.IsConnected)
            {
                try
                {
                    obs.Disconnect();
                }
                catch (Exception e)
                {
                    log.error("Failed to disconnect. " + e.Message);
                    return false;
                }
            }

            return true;
        }

        public event OutputStateCallback RecordingStateChanged;

        private void Obs_RecordingStateChanged(OBSWebsocket sender, OutputState type)
        {
            switch (type)
            {
                // Starting and Started count as recording, Stopping and Stopped as not recording.
                // Any other state leaves IsRecording unchanged but is still forwarded.
                case OutputState.Starting:
                    log.info("OBS is starting recording.");
                    IsRecording = true;
                    break;
                case OutputState.Started:
                    log.info("OBS has started recording.");
                    IsRecording = true;
                    break;
                case OutputState.Stopping:
                    log.info("OBS is stopping recording.");
                    IsRecording = false;
                    break;
                case OutputState.Stopped:
                    log.info("OBS has stopped recording.");
                    IsRecording = false;
                    break;
            }

            RecordingStateChanged?.Invoke(sender, type);
        }

        private void RecordRetry(Boolean retry)
        {
            if (Open())
            {
                if (Connect())
                { 
                    try
                    {
                        log.warn("Starting recording.");
                        obs.StartRecording();

                        // Only the first attempt schedules a check. One second later, a window
                        // captioned Recording error triggers Close and a single second attempt,
                        // which runs on that thread-pool thread.
                        if (retry)
                        {
                            ThreadPool.QueueUserWorkItem(o =>
                            {
                                Thread.Sleep(1000);
                                if(WindowHelpers.FindWindowByCaption("Recording error") != IntPtr.Zero)
                                {
                                    log.warn("Recording error detected. Will retry one time.");
                                    Close();
                                    RecordRetry(false); //Passing false prevents an infinite retry situation
                                }
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        // A recording that is already running is treated as started; any other
                        // failure closes OBS through Close.
                        if (e.Message == "recording already active")
                        {
                            Obs_RecordingStateChanged(obs, OutputState.Started);
                            log.warn("Recording is already started. ");
                        }
                        else
                        {
                            log.error("Unable to start recording. " + e.Message);
                            Close();
                        }
                    }
                }
            }
        }

        public void Record() {
            // Allows one automatic retry after a detected recording error.
            RecordRetry(true);
        }

        public void Stop()
        {
            // Open runs first, so a local OBS that is not running is started before the stop
            // request is sent.
            if (Open())
            {
                if (Connect())
                {
                    try
                    {
                        obs.StopRecording();
                    }
                    catch (Exception e)
                    {
                        if (e.Message == "recording not active")
                        {
                            Obs_RecordingStateChanged(obs, OutputState.Stopped);
                            log.warn("Recording is already stopped. ");
                        }
                        else
                        {
                            log.error("Unable to stop recording. " + e.Message);
                        }
                    }
                }
            }
        }
    }
}
