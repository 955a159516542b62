/*
 * Pins how Config validates, parses and saves its settings, and how LoggerWriter writes log
 * entries. Each setter given unparseable or out-of-range input must keep the default value and
 * fire no change event. Window-state names parse with a space and in any case. The OBS WebSocket
 * setting accepts a bare port and fills in 127.0.0.1. Save writes two comment lines and then
 * thirteen key=value lines in a fixed order, and LoggerWriter both receives entries raised through
 * Logger.LoggedEntry and moves an oversized file to .bak before writing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace UWPAppTuner.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void InvalidValuesKeepThePreviousOneAndRaiseNoChange()
        {
            Config config = new Config();
            int changes = 0;
            // One counter is shared by all six change events, so a single assert on zero covers
            // every rejected set.
            config.HDHR.FullHeightChanged += (s, e) => changes++;
            config.HDHR.FullWidthChanged += (s, e) => changes++;
            config.HDHR.RetryChanged += (s, e) => changes++;
            config.HDHR.AppResizeChanged += (s, e) => changes++;
            config.OBS.WebSocketPortChanged += (s, e) => changes++;
            config.HTTP.HttpPortChanged += (s, e) => changes++;

            // Both the text and the numeric overloads are tried: zero is rejected for height and
            // retry, and "-1" for width.
            config.HDHR.SetFullHeight("tall");
            config.HDHR.SetFullHeight(0);
            config.HDHR.SetFullWidth("-1");
            config.HDHR.SetRetry("often");
            config.HDHR.SetRetry(0);
            config.HDHR.SetAppWindowState("tiny");
            // Three colon-separated parts and a zero port are both rejected, leaving the default
            // endpoint in place.
            config.OBS.SetWebSocket("host:4444:1");
            config.OBS.SetWebSocket("localhost:0");
            config.HTTP.SetHttpPort(0);

            Assert.Equal(0, changes);
            // The values asserted here are the defaults a fresh Config starts with.
            Assert.Equal(1080, config.HDHR.FullHeight);
            Assert.Equal(1920, config.HDHR.FullWidth);
            Assert.Equal(20, config.HDHR.Retry);
            Assert.Equal(AppWindowState.FullScreen, config.HDHR.AppWindowState);
            Assert.Equal("127.0.0.1:4444", config.OBS.WebSocket);
            Assert.Equal(63236, config.HTTP.HttpPort);
        }

        [Fact]
        public void WindowStateNamesAreAcceptedWithASpaceAndInAnyCase()
        {
            Config config = new Config();
            config.HDHR.SetAppWindowState("no resize");
            Assert.Equal(AppWindowState.NoResize, config.HDHR.AppWindowState);
            config.HDHR.SetAppWindowState("FULL SCREEN");
            Assert.Equal(AppWindowState.FullScreen, config.HDHR.AppWindowState);
        }

        [Fact]
        public void WebSocketTakesABarePortAndKnowsALocalHost()
        {
            Config config = new Config();
            config.OBS.SetWebSocket("4455");
            Assert.Equal("127.0.0.1:4455", config.OBS.WebSocket);
            Assert.False(config.OBS.IsWebSocketRemote);

            config.OBS.SetWebSocket("localhost:4455");
            Assert.False(config.OBS.IsWebSocketRemote);

            // The machine's own host name counts as remote, unlike localhost or a bare port.
            config.OBS.SetWebSocket(Dns.GetHostName() + ":4455");
            Assert.True(config.OBS.IsWebSocketRemote);
        }

        [Fact]
        public void SaveWritesTheLinesThatAppReadsBack()
        {
            Config config = new Config();
            config.Minimize = true;
            config.HDHR.SetAppWindowState(AppWindowState.Maximize);
            config.HDHR.SetChannel("5.1");
            config.HTTP.SetEnabled(true);
            config.OBS.SetWebSocketPassword("secret");
            String file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");

            Assert.True(config.Save(file));

            String[] lines = File.ReadAllLines(file);
            File.Delete(file);
            // Two leading comment lines plus 13 settings make 15 lines.
            Assert.Equal(15, lines.Length);
            Assert.StartsWith("#", lines[0]);
            Assert.StartsWith("#", lines[1]);
            // This is the order Save writes in; settings the test did not set keep their defaults,
            // as with obs-enable=false.
            Assert.Equal(new[]
            {
                "minimize=true",
                "app=" + Config.HDHR_APP,
                "caption=HDHomeRun",
                "height=1080",
                "width=1920",
                "app-resize=maximize",
                "channel=5.1",
                "http=true",
                "http-port=63236",
                "obs-enable=false",
                "obs-exe=" + Config.OBS_EXE_PATH,
                "obs-socket=127.0.0.1:4444",
                "obs-password=secret",
            }, lines.Skip(2));
        }

        [Fact]
        public void LoggedEntriesReachTheFileAndABigFileMovesToBak()
        {
            String file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            LoggerWriter writer = new LoggerWriter(file);
            Logger.LoggedEntry += writer.WriteLog;
            try
            {
                Logger.GetLogger("Test").info("entry reaches the file");
                // The entry reaches the writer through an event and may land after info returns,
                // so the loop polls up to 50 times at 100 ms, about five seconds in all, until the
                // text appears.
                for (int i = 0; i < 50 && !(File.Exists(file) && File.ReadAllText(file).Contains("entry reaches the file")); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Contains("entry reaches the file", File.ReadAllText(file));
            }
            finally
            {
                // Unsubscribing keeps later log entries from being written to this file.
                Logger.LoggedEntry -= writer.WriteLog;
            }

            String big = file + ".big";
            // The file holds 1048577 bytes, and the test expects WriteLog to move the whole file
            // to .bak and then start the file over with only the new entry.
            File.WriteAllText(big, new String('x', 1048577));
            // WriteLog is called directly with a null sender, without going through Logger.
            new LoggerWriter(big).WriteLog(null, "new file");

            Assert.Equal(1048577, new FileInfo(big + ".bak").Length);
            Assert.Equal("new file", File.ReadAllText(big));
            File.Delete(file);
            File.Delete(big);
            File.Delete(big + ".bak");
        }
    }
}
