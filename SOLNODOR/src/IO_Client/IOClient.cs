/*
 * Wraps a WebSocket connection that exchanges JSON arrays made of a message name and one payload,
 * and dispatches incoming messages to callbacks registered by name. The socket's receive handler
 * only queues text; a background worker drains the queue, parses each array and notifies
 * listeners. Open, error, close and parse failures reach the same listener table under the names
 * connection, error, disconnect and debug. After a close the client waits three seconds and
 * reconnects while Enable is set; close clears Enable, which stops both reconnection and the
 * worker loop.
 */
using System;
using System.Collections.Generic;
using WebSocketSharp;
using System.ComponentModel;
using System.Threading;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IO_Client
{
    class IOClient
    {
        private WebSocket socket;
        /// <summary>
        /// Maps a message name to its callbacks in registration order; guarded because on and
        /// NotifyListeners run on different threads.
        /// </summary>
        private Dictionary<string, List<Action<Object>>> listeners;
        private readonly Mutex ListenersSyncObject, SocketSyncObject;
        /// <summary>
        /// Filled on the socket's receive thread and drained by the worker, which syncMsgEvent
        /// wakes.
        /// </summary>
        private ConcurrentQueue<String> msgList;
        private BackgroundWorker mainThread;
        private DateTime connectTime;
        private AutoResetEvent syncMsgEvent;
        private string ServerAddress, username, password;
        /// <summary>
        /// Counts reconnects since the last successful open and is reported in the disconnect
        /// payload.
        /// </summary>
        private int ConnectionAttempts; 
        private bool Enable;

        public IOClient()
        {

            listeners = new Dictionary<string, List<Action<Object>>>();
            ListenersSyncObject = new Mutex();
            SocketSyncObject = new Mutex();

            // The worker is started from websocket_Opened, not here, so no messages are dispatched
            // before the first open.
            mainThread = new BackgroundWorker();
            mainThread.DoWork += MainThreadFunction;
            msgList = new ConcurrentQueue<string>();
            syncMsgEvent = new AutoResetEvent(false);


        }

        //this thread will notify all listener registered
        private void MainThreadFunction(object sender, DoWorkEventArgs e)
        {
            while(Enable)
            {
                 // The one-second timeout lets the loop recheck Enable, so it ends within about a
                 // second of close even with no traffic.
                 if (syncMsgEvent.WaitOne(TimeSpan.FromMilliseconds(1000)))
                {
                    var message = String.Empty;
                    // Drains everything queued, since one Set can stand for several received
                    // messages. Each message must be a JSON array whose first element is the
                    // message name; one that is not, or whose listener throws, is reported as a
                    // debug message and the loop goes on.
                    while (msgList.Count > 0)
                    {
                        if (msgList.TryDequeue(out message))
                        {
                            try
                            {
                                dynamic notification = JArray.Parse(message);
                                NotifyListeners(notification);
                            }
                            catch (Exception ex)
                            {
                                SendDebugMsg(ex.Message);
                            }
                        }
                    }
                }
            }
 
           
        }
        /// <summary>
        /// Closes any previous socket first; its later close event then sees sender != socket and
        /// does not reconnect. The third SetCredentials argument sends credentials with the first
        /// request.
        /// </summary>
        private void initSocket()
        {
            if (socket != null)
                close();

            socket = new WebSocket(GetUrl(ServerAddress));
            socket.SetCredentials(username, password, true);

            socket.OnOpen += websocket_Opened;
            socket.OnError += websocket_Error;
            socket.OnClose += websocket_Closed;
            socket.OnMessage += websocket_MessageReceived;

        }

        /// <summary>
        /// Address and credentials are kept so reconnects after a close reuse them.
        /// </summary>
        public void connect(string ServerAddress, string username, string password)
        {
            this.ServerAddress = ServerAddress;
            this.username = username;
            this.password = password;


            connect();
        }

        private void connect()
        {

            initSocket();


            lock (SocketSyncObject)
            {
                Enable = true;
                if (!socket.IsAlive)
                {
                    // ConnectAsync returns at once; success or failure arrives through OnOpen,
                    // OnError or OnClose.
                    socket.ConnectAsync();
                }
            }
        }

        /// <summary>
        /// emit("ping", 5) sends {"data":["ping",5]}. When the socket is not open, nothing is sent,
        /// queued or reported.
        /// </summary>
        public void emit(string msg, object data)
        {
            JObject sendObject = new JObject();
            JArray array = new JArray();
            array.Add(msg);
            array.Add(data);
            sendObject.Add("data", array);

            if (socket != null && socket.ReadyState == WebSocketState.Open)
            {
                lock (SocketSyncObject)
                {  
                    socket.Send(JsonConvert.SerializeObject(sendObject));
                }
            }

        }

        /// <summary>
        /// Creates the list on first use; callbacks accumulate, so registering the same function
        /// twice runs it twice.
        /// </summary>
        public void on(string msg, Action<dynamic> func)
        {
            lock (ListenersSyncObject)
            {
                if (!listeners.ContainsKey(msg))
                {
                    listeners.Add(msg, new List<Action<object>>());
                }
                List<Action<Object>> funcs;
                if (listeners.TryGetValue(msg, out funcs))
                {
                    funcs.Add(func);
                }
            }
        }



        public void close()
        {
            lock (SocketSyncObject)
            {
                // Clearing Enable first makes the close handler detach and drop the socket instead
                // of reconnecting; unprocessed queued messages are discarded.
                Enable = false;
                if (socket != null && socket.IsAlive)
                {
                    socket.CloseAsync(CloseStatusCode.Normal);
                }
                clearMsgList();
            }
        }

        private string GetUrl(string address)
        {
            Uri uri;
            if (address.Contains("wss://"))
            {

                if (!Uri.TryCreate(address, UriKind.Absolute, out uri))
                {
                    return null;
                }

                return address;
            }

            if (address.Contains("ws://"))
            {

                if (!Uri.TryCreate(address, UriKind.Absolute, out uri))
                {
                    return null;
                }

                return address;
            }

            System.Net.IPAddress ipaddress;
            bool ipres = System.Net.IPAddress.TryParse(address, out ipaddress);
            // IF it's not a ipaddress = websocket uri
            if (!ipres)
            {
                return "ws://" + address;
            }

            return "ws://" + ipaddress.ToString() + ":3000";

        }
        private void websocket_Opened(object sender, EventArgs e)
        {
            
            connectTime = DateTime.Now;
            ConnectionAttempts = 0;
            // On a reconnect the worker started for an earlier connection is usually still running
            // and keeps serving.
            if (!mainThread.IsBusy)
                mainThread.RunWorkerAsync();

            JArray array = new JArray();
            array.Add("connection");
            array.Add(null);
            // Delivered on the socket's event thread, not the worker, so listeners must tolerate
            // either thread.
            NotifyListeners(array);
   
        }


        private void websocket_Error(object sender, ErrorEventArgs e)
        {
            // Messages still queued when the connection fails are dropped.
            clearMsgList();
            JArray array = new JArray();
            array.Add("error");
            array.Add(null);
            NotifyListeners(array);
        }

        private void websocket_Closed(object sender, CloseEventArgs e)
        {
            clearMsgList();
            JArray array = new JArray();
            array.Add("disconnect");
            array.Add("Attempts:" + ConnectionAttempts.ToString());
            NotifyListeners(array);

            // Blocks this event thread for three seconds before deciding whether to reconnect.
            Thread.Sleep(3000);
            lock (SocketSyncObject)
            {
                // A socket that a later connect has already replaced is left alone.
                if (sender != socket)
                    return;
                if (Enable)
                {
                    ConnectionAttempts++;
                    connect();
                }
                else
                {
                    // Detaching keeps a discarded socket from reaching this client again.
                    socket.OnOpen -= websocket_Opened;
                    socket.OnError -= websocket_Error;
                    socket.OnClose -= websocket_Closed;
                    socket.OnMessage -= websocket_MessageReceived;

                    socket = null;
                }
            }
        }

        private void websocket_MessageReceived(object sender, MessageEventArgs e)
        {
            msgList.Enqueue(e.Data);
            syncMsgEvent.Set();
        }

        private void NotifyListeners(dynamic message)
        {
            // The first element must convert to a string; the second is passed whole, and is null
            // for connection and error.
            string msg = message[0];
            lock (ListenersSyncObject)
            { 
                List<Action<Object>> funcs;
                if (listeners.TryGetValue(msg, out funcs))
                {
                    // Callbacks run while the listener lock is held, so another thread calling on
                    // waits until dispatch ends.
                    funcs.ForEach(func => func(message[1]));
                }
            }
        }

        private void clearMsgList()
        {
            while (!msgList.IsEmpty)
            {
                string item;
                msgList.TryDequeue(out item);
            }

        }

        private void SendDebugMsg(string msg)
        {
            JArray array = new JArray();
            array.Add("debug");
            array.Add(msg);
            // With no debug listener registered, the error text is discarded.
            NotifyListeners(array);

        }



    }
}
