/*
 * Formats each log message as the bracketed level, a tab, the current short date, a tab and the
 * text, then either appends it to a file or sends it as a UDP datagram to a loopback port. Both
 * listeners swallow every exception, so a failed write is silently lost and never reaches the
 * caller. The filter is stored in the base class but WriteLine itself does not check it.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace SOLNODOR
{
    abstract class LoggerListener
    {
        public LogLevel filter;
        public abstract void WriteLine(string text, LogLevel level);
        public LoggerListener(LogLevel filter)
        {
            this.filter = filter;
        }
    };

    class DTraceListenerFile : LoggerListener
    {
        /// <summary>
        /// Relative path, so it resolves against the process's current working directory.
        /// </summary>
        String fname = "Log.txt";
        public DTraceListenerFile(LogLevel filter)
            : base(filter)
        {
        }

        public override void WriteLine(string text, LogLevel level)
        {
            string s = "[" + level + "]\t" + DateTime.Now.ToShortDateString() + "\t" + text;

            try
            {
                // The file is opened in append mode and closed for every line, and it is created
                // if it does not exist.
                using (var f = new StreamWriter(fname, true))
                {
                    f.WriteLine(s.ToCharArray());
                }
            }
            catch (Exception) { }
        }
    };

    class DTraceListenerSocket : LoggerListener
    {
        UdpClient client;
        IPEndPoint ipep;
        public DTraceListenerSocket(LogLevel filter, int port)
            : base(filter)
        {
            // Datagrams only go to the local machine, on the given port.
            ipep = new IPEndPoint(IPAddress.Loopback, port);
            client = new UdpClient();
        }

        public override void WriteLine(string text, LogLevel level)
        {
            string s = "[" + level + "]" + "\t" + DateTime.Now.ToShortDateString() + "\t" + text;

            try
            {
                // Encoding.ASCII replaces any non-ASCII character with '?'.
                byte[] data = System.Text.Encoding.ASCII.GetBytes(s);
                client.Send(data, data.Length, ipep);
            }
            catch (Exception) { }
        }
    };
}
