// A plain stand-in for OBS Studio (obs64), for running UWPAppTuner's recording jobs where OBS can't
// run. It is only a websocket server that answers obs-websocket 4.x requests: authentication and
// starting and stopping one recording state, with the recording updates sent to every connection.
// Nothing is recorded. Port: the environment variable OBS_PORT (default 4444), on 127.0.0.1;
// password: OBS_PASSWORD (unset or empty: no authentication). Arguments are ignored; it runs until
// it is ended.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace obs64
{
    public static class Program
    {
        private static readonly string password = Environment.GetEnvironmentVariable("OBS_PASSWORD") ?? "";
        private static readonly List<Connection> connections = new List<Connection>();
        private static bool recording;

        private class Connection
        {
            public WebSocket Socket;
            public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);
            public bool Authenticated;
            public string Salt;
            public string Challenge;
        }

        public static void Main(string[] args)
        {
            string port = Environment.GetEnvironmentVariable("OBS_PORT");
            if (string.IsNullOrEmpty(port))
            {
                port = "4444";
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("OBS stand-in listening on ws://127.0.0.1:" + port + "/");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                if (!context.Request.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    context.Response.Close();
                    continue;
                }
                Task.Run(() => Serve(context));
            }
        }

        private static async Task Serve(HttpListenerContext context)
        {
            WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            Connection connection = new Connection { Socket = socket, Authenticated = password.Length == 0 };
            lock (connections)
            {
                connections.Add(connection);
            }

            byte[] buffer = new byte[8192];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    StringBuilder text = new StringBuilder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    }
                    while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }

                    Console.WriteLine(text);
                    await Answer(connection, JsonNode.Parse(text.ToString()).AsObject());
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Connection ended: " + e.Message);
            }
            finally
            {
                lock (connections)
                {
                    connections.Remove(connection);
                }
                socket.Dispose();
            }
        }

        private static async Task Answer(Connection connection, JsonObject request)
        {
            string requestType = (string)request["request-type"];
            JsonObject answer = new JsonObject { ["message-id"] = request["message-id"]?.DeepClone(), ["status"] = "ok" };
            string error = null;
            string[] updates = new string[0];

            lock (connections)
            {
                if (requestType == "GetAuthRequired")
                {
                    answer["authRequired"] = password.Length > 0;
                    if (password.Length > 0)
                    {
                        connection.Salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                        connection.Challenge = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                        answer["salt"] = connection.Salt;
                        answer["challenge"] = connection.Challenge;
                    }
                }
                else if (requestType == "Authenticate")
                {
                    if (connection.Challenge != null && (string)request["auth"] == Hash(Hash(password + connection.Salt) + connection.Challenge))
                    {
                        connection.Authenticated = true;
                    }
                    else
                    {
                        error = "Authentication Failed.";
                    }
                }
                else if (!connection.Authenticated)
                {
                    error = "Not Authenticated.";
                }
                else if (requestType == "StartRecording")
                {
                    if (recording)
                    {
                        error = "recording already active";
                    }
                    else
                    {
                        recording = true;
                        updates = new[] { "RecordingStarting", "RecordingStarted" };
                    }
                }
                else if (requestType == "StopRecording")
                {
                    if (!recording)
                    {
                        error = "recording not active";
                    }
                    else
                    {
                        recording = false;
                        updates = new[] { "RecordingStopping", "RecordingStopped" };
                    }
                }
                else
                {
                    error = "invalid request type";
                }
            }

            if (error != null)
            {
                answer["status"] = "error";
                answer["error"] = error;
            }
            await Send(connection, answer);

            foreach (string update in updates)
            {
                Connection[] all;
                lock (connections)
                {
                    all = connections.ToArray();
                }
                foreach (Connection other in all)
                {
                    await Send(other, new JsonObject { ["update-type"] = update });
                }
            }
        }

        private static async Task Send(Connection connection, JsonObject message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message.ToJsonString());
            await connection.SendLock.WaitAsync();
            try
            {
                await connection.Socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to send: " + e.Message);
            }
            finally
            {
                connection.SendLock.Release();
            }
        }

        private static string Hash(string text)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
