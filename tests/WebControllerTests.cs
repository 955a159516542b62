/*
 * Checks that WebController follows the HTTP config. Enabling it starts a listener on the set
 * port, changing the port while enabled moves the listener, and disabling it stops the listener.
 * The Started event adds true on each start and false on each stop, so a port move shows up as a
 * stop followed by a start.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace UWPAppTuner.Tests
{
    public class WebControllerTests
    {
        [Fact]
        public void ServesWhileEnabledOnTheConfiguredPort()
        {
            Config config = new Config();
            AppController appController = new AppController(config.HDHR);
            OBSController recorder = new OBSController(config.OBS);
            WebController web = new WebController(appController, recorder, config.HTTP);
            List<Boolean> started = new List<Boolean>();
            web.Started += (s, e) => started.Add(e);
            int port = TestNetwork.FreePort();
            try
            {
                config.HTTP.SetHttpPort(port);
                config.HTTP.SetEnabled(true);

                // Setting the port while disabled raises no event; only enabling starts the
                // listener.
                Assert.Equal(new[] { true }, started);
                Assert.True(web.IsListening);
                Assert.Equal(Tuple.Create(200, "channel=2\r\nstopped=true\r\nrecording=false\r\n"), TestNetwork.Get(port, "/status"));
                // A channel path with no value answers 400, and /record answers 404 in this setup.
                Assert.Equal(400, TestNetwork.Get(port, "/channel/").Item1);
                Assert.Equal(404, TestNetwork.Get(port, "/record").Item1);

                int moved = TestNetwork.FreePort();
                config.HTTP.SetHttpPort(moved);
                Assert.Equal(200, TestNetwork.Get(moved, "/status").Item1);
                // A null result means nothing answers, so the old port has been released.
                Assert.Null(TestNetwork.Get(port, "/status"));

                config.HTTP.SetEnabled(false);
                // The middle false and true come from the port move.
                Assert.Equal(new[] { true, false, true, false }, started);
                Assert.False(web.IsListening);
                Assert.Null(TestNetwork.Get(moved, "/status"));
            }
            finally
            {
                // Stop releases the port even when an assert fails before the test disables HTTP.
                web.Stop();
            }
        }
    }
}
