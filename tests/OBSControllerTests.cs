/*
 * Drives OBSController against the obs64 program shipped next to the tests. Open starts that
 * program, and it listens on the port and password given through environment variables. The test
 * connects with the right password and with a wrong one, then records twice and stops twice. Every
 * RecordingStateChanged value is collected in a locked list, since the events can arrive on other
 * threads. WaitFor polls that list, and the finally block force-closes obs64 so a failed assert
 * leaves no process running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using OBSWebsocketDotNet.Types;
using Xunit;

namespace UWPAppTuner.Tests
{
    public class OBSControllerTests
    {
        [Fact]
        public void RecordsAndStopsThroughTheStandIn()
        {
            // A free loopback port avoids any clash with a port already in use on the machine.
            int port = TestNetwork.FreePort();
            // The stand-in that Open starts takes its port and password from these.
            Environment.SetEnvironmentVariable("OBS_PORT", port.ToString());
            Environment.SetEnvironmentVariable("OBS_PASSWORD", "secret");
            Config config = new Config();
            config.OBS.SetExecutable(Path.Combine(AppContext.BaseDirectory, "obs64"));
            config.OBS.SetWebSocket(port.ToString());
            config.OBS.SetWebSocketPassword("secret");
            OBSController recorder = new OBSController(config.OBS);
            List<OutputState> states = new List<OutputState>();
            recorder.RecordingStateChanged += (sender, type) => { lock (states) states.Add(type); };
            try
            {
                Assert.True(recorder.Open());
                Assert.NotEmpty(Process.GetProcessesByName("obs64"));
                // The test waits for the port to accept connections before calling Connect.
                TestNetwork.WaitForPort(port);
                Assert.True(recorder.Connect());

                Config wrong = new Config();
                wrong.OBS.SetWebSocket(port.ToString());
                wrong.OBS.SetWebSocketPassword("wrong");
                Assert.False(new OBSController(wrong.OBS).Connect());

                recorder.Record();
                // The first Record is expected to raise Starting and then Started.
                WaitFor(states, 2);
                Assert.True(recorder.IsRecording);
                // Already recording: reported as started again.
                recorder.Record();
                Assert.True(recorder.IsRecording);
                Assert.Equal(new[] { OutputState.Starting, OutputState.Started, OutputState.Started }, states);

                recorder.Stop();
                // Five states: the three from recording, plus Stopping and Stopped.
                WaitFor(states, 5);
                Assert.False(recorder.IsRecording);
                // Not recording: reported as stopped again.
                recorder.Stop();
                // GetRange(3, 3) skips the three recording states and checks only the stop
                // sequence.
                Assert.Equal(new[] { OutputState.Stopping, OutputState.Stopped, OutputState.Stopped }, states.GetRange(3, 3));

                Assert.True(recorder.Close());
                Assert.Empty(Process.GetProcessesByName("obs64"));
            }
            finally
            {
                WindowHelpers.ForceCloseApp("obs64");
            }
        }

        /// <summary>
        /// Returns once the list holds at least count entries, or gives up quietly after 50 tries
        /// 100 ms apart (about five seconds), leaving the asserts that follow to report any
        /// shortfall.
        /// </summary>
        private static void WaitFor(List<OutputState> states, int count)
        {
            for (int i = 0; i < 50; i++)
            {
                lock (states)
                {
                    if (states.Count >= count)
                    {
                        return;
                    }
                }
                Thread.Sleep(100);
            }
        }
    }
}
