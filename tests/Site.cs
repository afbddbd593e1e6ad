/*
 * Holds a test server on a free loopback port, loaded from site.json, and one MassClient connected
 * to it, and records the client's general events and status codes for later checks. Tests push
 * JSON lines with Push and wait for their effects with Until; Dispose disconnects the client and
 * stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MassServer;
using SOLNODOR;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The sample site served by the MASS stand-in on a free loopback port, and a client of it
    /// </summary>
    public class Site : IDisposable
    {
        public const string User = "operator", Password = "secret";
        public readonly int Port;
        /// <summary>
        /// Filled from client event handlers; every write and read locks the list.
        /// </summary>
        public readonly List<GeneralEventArgs> Events = new List<GeneralEventArgs>();
        public readonly List<StatusEventCode> Statuses = new List<StatusEventCode>();
        public TrackingServer Server;
        public MassClient Client;

        public Site()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = StartServer();
        }

        public string Address => "ws://127.0.0.1:" + Port;

        public TrackingServer StartServer()
        {
            var server = new TrackingServer(File.ReadAllText("site.json"), Port);
            server.Start();
            return server;
        }

        public MassClient Connect(string password = Password)
        {
            Client = new MassClient(Address, User, password);
            // Handlers are attached before Connect, so events from the initial site state are
            // recorded too.
            Client.GeneralEvent += (sender, e) => { lock (Events) Events.Add(e); };
            Client.StatusChangeEvent += (sender, e) => { lock (Statuses) Statuses.Add(e.eventcode); };
            Client.Connect();
            return Client;
        }

        public List<GeneralEventArgs> Seen(GeneralEventCode code)
        {
            // Returns a copy taken under the lock, so callers can enumerate it while events keep
            // arriving.
            lock (Events) return Events.Where(e => e.eventcode == code).ToList();
        }

        /// <summary>
        /// Sends a line to every client and waits until the client has handled it; a line that
        /// should change nothing gets a moment instead
        /// </summary>
        public void Push(string line, Func<bool> handled = null)
        {
            // Single quotes become double quotes so tests can write JSON inside C# strings; text
            // values therefore can't hold an apostrophe.
            Assert.True(Server.Push(line.Replace('\'', '"')));
            if (handled == null)
                Thread.Sleep(300);
            else
                Until(handled);
        }

        public static void Until(Func<bool> condition, int seconds = 10)
        {
            // The condition is checked before the deadline, so one that turns true on the last
            // poll still passes; otherwise it polls every 20 ms and fails with "timed out".
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // Client is null if Connect was never called.
            Client?.Disconnect();
            Server.Stop();
        }
    }
}
