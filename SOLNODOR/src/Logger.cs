/*
 * Stamps each message with the time and the sender's type name, then sends it to every listener
 * whose filter matches the level; nothing is written while disabled.
 */
using System.Collections.Generic;
using System;

namespace SOLNODOR
{
    class Logger
    {
        bool enable = false;
        List<LoggerListener> listeners = new List<LoggerListener>();

        public void AddListener(LoggerListener listener)
        {
            listeners.Add(listener);
        }

        public bool Enable { get { return enable; } set { enable = value; } }

        public void WriteMessage(object sender, string errmsg, LogLevel level)
        {
            if (!enable)
            {
                return;
            }

            errmsg = sender == null ? errmsg : sender.GetType().Name + ":: " + errmsg;
            var now = DateTime.Now;
            // Trimming removes spaces and the A, M and P letters from the ends of the time. At 678
            // ms, "3:04:05 PM" becomes "3:04:05.67".
            var shortdatetimestr = now.ToLongTimeString().Trim(" AMP".ToCharArray()) + "." + (now.Millisecond / 10).ToString("00");
            var result = shortdatetimestr + "\t" + errmsg;

            foreach (var l in listeners)
            {
                // Level and filter are bit flags that need one shared bit.
                if ((l.filter & level) != 0)
                {
                    l.WriteLine(result, level);
                }
            }
        }
    }
}
