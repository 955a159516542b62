// A replacement for the obs-websocket-dotnet client library, which no package registry here serves.
// It holds only the members that UWPAppTuner calls and speaks the obs-websocket protocol, version 4
// (JSON text messages), over ClientWebSocket, so it works against OBS Studio with obs-websocket 4.x
// as well as against the stand-in under stubs/obs64.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBSWebsocketDotNet.Types;

namespace OBSWebsocketDotNet.Types
{
    public enum OutputState
    {
        Starting,
        Started,
        Stopping,
        Stopped
    }
}

namespace OBSWebsocketDotNet
{
    public delegate void OutputStateCallback(OBSWebsocket sender, OutputState type);

    /// <summary>
    /// The server refused the password.
    /// </summary>
    public class AuthFailureException : Exception
    {
        public AuthFailureException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The server answered a request with an error; the message is the server's text.
    /// </summary>
    public class ErrorResponseException : Exception
    {
        public ErrorResponseException(string message) : base(message)
        {
        }
    }

    public class OBSWebsocket
    {
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(5);

        private volatile ClientWebSocket socket;
        private readonly object sendLock = new object();
        private readonly ConcurrentDictionary<string, TaskCompletionSource<JObject>> pending = new ConcurrentDictionary<string, TaskCompletionSource<JObject>>();
        private int lastMessageId;

        public event OutputStateCallback RecordingStateChanged;

        public bool IsConnected
        {
            get
            {
                ClientWebSocket current = socket;
                return current != null && current.State == WebSocketState.Open;
            }
        }

        /// <summary>
        /// Drops an earlier connection and opens the url. When no connection can be made it returns
        /// and IsConnected stays false; a refused password throws AuthFailureException.
        /// </summary>
        public void Connect(string url, string password)
        {
            Disconnect();

            ClientWebSocket opened = new ClientWebSocket();
            try
            {
                using (CancellationTokenSource timeout = new CancellationTokenSource(TIMEOUT))
                {
                    opened.ConnectAsync(new Uri(url), timeout.Token).GetAwaiter().GetResult();
                }
            }
            catch (Exception)
            {
                opened.Dispose();
                return;
            }

            socket = opened;
            Thread reader = new Thread(ReadMessages);
            reader.IsBackground = true;
            reader.Start(opened);

            JObject authInfo;
            try
            {
                authInfo = SendRequest("GetAuthRequired", new JObject());
            }
            catch (ErrorResponseException)
            {
                Disconnect();
                throw;
            }
            catch (Exception)
            {
                // No answer: counts as no connection.
                Disconnect();
                return;
            }

            if ((bool?)authInfo["authRequired"] == true)
            {
                string secret = Hash(password + (string)authInfo["salt"]);
                JObject authenticate = new JObject();
                authenticate["auth"] = Hash(secret + (string)authInfo["challenge"]);
                try
                {
                    SendRequest("Authenticate", authenticate);
                }
                catch (Exception e)
                {
                    Disconnect();
                    throw new AuthFailureException(e.Message);
                }
            }
        }

        public void Disconnect()
        {
            ClientWebSocket current = socket;
            socket = null;
            if (current == null)
            {
                return;
            }

            try
            {
                if (current.State == WebSocketState.Open)
                {
                    using (CancellationTokenSource timeout = new CancellationTokenSource(TIMEOUT))
                    {
                        current.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", timeout.Token).GetAwaiter().GetResult();
                    }
                }
            }
            finally
            {
                current.Dispose();
            }
        }

        public void StartRecording()
        {
            SendRequest("StartRecording", new JObject());
        }

        public void StopRecording()
        {
            SendRequest("StopRecording", new JObject());
        }

        private static string Hash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        /// <summary>
        /// Sends one request and waits for the answer with the same message-id.
        /// </summary>
        private JObject SendRequest(string requestType, JObject request)
        {
            ClientWebSocket current = socket;
            if (current == null)
            {
                throw new InvalidOperationException("Not connected to OBS.");
            }

            string messageId = Interlocked.Increment(ref lastMessageId).ToString();
            request["request-type"] = requestType;
            request["message-id"] = messageId;

            TaskCompletionSource<JObject> answer = new TaskCompletionSource<JObject>();
            pending[messageId] = answer;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(request.ToString(Formatting.None));
                // ClientWebSocket takes one send at a time.
                lock (sendLock)
                {
                    current.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                }
                if (!answer.Task.Wait(TIMEOUT))
                {
                    throw new TimeoutException("OBS did not answer " + requestType + ".");
                }
            }
            finally
            {
                pending.TryRemove(messageId, out _);
            }

            JObject response = answer.Task.Result;
            if ((string)response["status"] == "error")
            {
                throw new ErrorResponseException((string)response["error"]);
            }
            return response;
        }

        /// <summary>
        /// The one reader of a connection: hands answers to their requests and raises the recording
        /// events, until the connection ends.
        /// </summary>
        private void ReadMessages(object state)
        {
            ClientWebSocket connection = (ClientWebSocket)state;
            byte[] buffer = new byte[8192];
            try
            {
                while (connection.State == WebSocketState.Open)
                {
                    using (MemoryStream message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = connection.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                            if (result.MessageType == WebSocketMessageType.Close)
                            {
                                connection.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).GetAwaiter().GetResult();
                                return;
                            }
                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);

                        Dispatch(JObject.Parse(Encoding.UTF8.GetString(message.ToArray())));
                    }
                }
            }
            catch (Exception)
            {
                // The connection was closed or broken; IsConnected now reads false.
            }
        }

        private void Dispatch(JObject message)
        {
            TaskCompletionSource<JObject> answer;
            string messageId = (string)message["message-id"];
            if (messageId != null && pending.TryGetValue(messageId, out answer))
            {
                answer.TrySetResult(message);
                return;
            }

            switch ((string)message["update-type"])
            {
                case "RecordingStarting":
                    RecordingStateChanged?.Invoke(this, OutputState.Starting);
                    break;
                case "RecordingStarted":
                    RecordingStateChanged?.Invoke(this, OutputState.Started);
                    break;
                case "RecordingStopping":
                    RecordingStateChanged?.Invoke(this, OutputState.Stopping);
                    break;
                case "RecordingStopped":
                    RecordingStateChanged?.Invoke(this, OutputState.Stopped);
                    break;
            }
        }
    }
}
