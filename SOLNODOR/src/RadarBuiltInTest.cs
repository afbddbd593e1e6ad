/*
 * Turns a radar built-in-test JSON report into typed readings and renders them as text. Parse
 * reads each key on its own, so a missing, malformed or out-of-range value falls back to a marker
 * without stopping the rest: NaN for floats, 0 for the UInt16 readings, -128 for temperature.
 * ToString prints the nested BitField's active fault events and then, in full mode, every reading,
 * converting the Tx detector value to dBm. Error and the summary text depend only on the BitField
 * mask. Each bit of that mask maps by position to a BitFieldEnum event, and each event's counter
 * sits in a parallel byte array.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SOLNODOR
{
    public class RadarBuiltInTest
    {
        /// <summary>
        /// Fault mask and per-fault counters; its Error and ToString drive this class's Error and
        /// the head of every report.
        /// </summary>
        private BitField bit_field;
        private float angle;
        private float angStd;
        private UInt16 currentmA;
        private UInt16 VmainmV;
        private UInt16 VextPOEmV;
        /// <summary>
        /// Signed so negative temperatures fit; -128 is also the fallback for a missing or
        /// out-of-range value, so a real reading of -128 looks the same as a failed one.
        /// </summary>
        private sbyte tempDeg;
        private UInt16 VnegmV;
        private float TxRfPdBm;
        private UInt16 VhighmV;
        private UInt16 VpllmV;
        private UInt16 Vrf1mV;
        private UInt16 Vrf2mV;
        private UInt16 VpdPremV;
        private UInt16 VpdCh0mV;
        private UInt16[] reserved;

        public RadarBuiltInTest()
        {
            bit_field = new BitField();
            reserved = new UInt16[18];
        }

        /// <summary>
        /// Returns false when json is null, is not a JObject (the dynamic conversion throws) or has
        /// no properties. Those exits leave every field at its previous value. Otherwise it returns
        /// true even if every key failed.
        /// </summary>
        public bool Parse(dynamic json)
        {

            try
            {
   
                JObject jobject = json;
                if (jobject.Count == 0)
                    return false;

                try
                {
                    // A missing key makes SelectToken return null, so ToString throws; non-numeric
                    // text makes float.Parse throw. Either way the catch stores NaN and the
                    // remaining keys are still read.
                    angle = float.Parse(jobject.SelectToken("jamming_angle").ToString());
                }
                catch
                {
                    angle = float.NaN;
                }

                try
                {
                    angStd = float.Parse(jobject.SelectToken("jamming_angle_std").ToString());
                }
                catch
                {
                    angStd = float.NaN;
                }
                 
                try
                {
                    TxRfPdBm = float.Parse(jobject.SelectToken("TxRfPdBm").ToString());
                }
                catch
                {
                    TxRfPdBm = float.NaN;
                }

                try
                {
                    // UInt16.Parse rejects negatives and values above 65535; for example 70000
                    // throws OverflowException and leaves 0, so 0 means either a true zero or a
                    // bad value.
                    currentmA = UInt16.Parse(jobject.SelectToken("currentmA").ToString());
                }
                catch
                {
                    currentmA = 0;
                }

                try
                {
                    VmainmV = UInt16.Parse(jobject.SelectToken("VmainmV").ToString());
                }
                catch
                {
                    VmainmV = 0;
                }

                try
                {
                    VextPOEmV = UInt16.Parse(jobject.SelectToken("VextPOEmV").ToString());
                }
                catch
                {
                    VextPOEmV = 0;
                }

                try
                {
                    // sbyte holds -128..127; a reading of 130 throws and falls back to -128.
                    tempDeg = sbyte.Parse(jobject.SelectToken("tempDeg").ToString());
                }
                catch
                {
                    tempDeg = -128;
                }

                try
                {
                    VnegmV = UInt16.Parse(jobject.SelectToken("VnegmV").ToString());
                }
                catch
                {
                    VnegmV = 0;
                }

                try
                {
                    VhighmV = UInt16.Parse(jobject.SelectToken("VhighmV").ToString());
                }
                catch
                {
                    VhighmV = 0;
                }

                try
                {
                    VpllmV = UInt16.Parse(jobject.SelectToken("VpllmV").ToString());
                }
                catch
                {
                    VpllmV = 0;
                }
           
                try
                {
                    Vrf1mV = UInt16.Parse(jobject.SelectToken("Vrf1mV").ToString());
                }
                catch
                {
                    Vrf1mV = 0;
                }

                try
                {
                    Vrf2mV = UInt16.Parse(jobject.SelectToken("Vrf2mV").ToString());
                }
                catch
                {
                    Vrf2mV = 0;
                }

                try
                {
                    VpdPremV = UInt16.Parse(jobject.SelectToken("VpdPremV").ToString());
                }
                catch
                {
                    VpdPremV = 0;
                }

                try
                {
                    VpdCh0mV = UInt16.Parse(jobject.SelectToken("VpdCh0mV").ToString());
                }
                catch
                {
                    VpdCh0mV = 0;
                }
                

            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With summary set, only the header and the BitField event list are returned; otherwise
        /// every reading follows, each separated by a blank line.
        /// </summary>
        public string ToString(bool summary = false)
        {
            string bitResult = "BIT result: \n";

            if (summary)
            {
                bitResult += bit_field.ToString();
                return bitResult;
            }

            bitResult += bit_field.ToString() + "\n\n";

            bitResult += "Angle: " + angle.ToString() + " deg \t";
            bitResult += "Angle Std: " + angStd.ToString() + "\n\n";

            // The stored value goes through mVoltToPower as millivolts and is rounded to one
            // decimal.
            bitResult += "Tx Power: " + mVoltToPower(TxRfPdBm).ToString("F1") + " dBm\n\n";
            bitResult += "Current: " + currentmA.ToString() + " mA\n\n";
            bitResult += "Main Voltage: " + VmainmV.ToString() + " mV\n\n";
            bitResult += "External Voltage (POE): " + VextPOEmV.ToString() + " mV\n\n";
            bitResult += "Temperature: " + tempDeg.ToString() + " deg\n\n";
            // VnegmV holds the magnitude, so the minus sign is added here.
            bitResult += "Nnegative Voltage: -" + VnegmV.ToString() + " mV\n\n";
            bitResult += "V high: " + VhighmV.ToString() + " mV\n\n";
            bitResult += "PLL Voltage: " + VpllmV.ToString() + " mV\n\n";
            bitResult += "RF Voltage 1: " + Vrf1mV.ToString() + " mV\n\n";
            bitResult += "RF Voltage 2: " + Vrf2mV.ToString() + " mV\n\n";
            bitResult += "Vpd Pre: " + VpdPremV.ToString() + " mV\n\n";
            bitResult += "Vpd Ch0: " + VpdCh0mV.ToString() + " mV\n\n";

            return bitResult;
        }

        /// <summary>
        /// Maps a detector voltage in mV to dBm as 8.6855*ln(V)+9.4758 with V in volts; e.g. 1000
        /// mV gives ln 1 = 0, so 9.4758, shown as 9.5. Zero would give negative infinity, so it
        /// returns -100 instead; NaN from a failed parse passes through as NaN.
        /// </summary>
        private double mVoltToPower(float v)
        {
            if (v == 0)
            {
                return -100;
            }
            return 8.6855 * Math.Log(v * 0.001f) + 9.4758;
        }

        /// <summary>
        /// Mirrors BitField.Error: true as soon as any mask bit is set.
        /// </summary>
        public bool Error
        {
            get
            {
                if (bit_field.Error)
                    return true;

                return false;
            }

        }
       
        /// <summary>
        /// Each value is the bit position in BitField.Data and the index into its counter array.
        /// BitField builds its events from these names in value order with offset equal to
        /// position, so values must stay contiguous from 0.
        /// </summary>
        public enum BitFieldEnum
        {
            Jamming = 0,
            Current = 1,
            Vmain = 2,
            VextPOE = 3,
            Temp = 4,
            Vneg = 5,
            TxRfP = 6,
            Vhigh = 7,
            Vpll = 8,
            Vrf1 = 9,
            Vrf2 = 10,
            VpdPre = 11,
            VpdCh0 = 12,
            PllLck = 13,
            Tamper = 14,
            AnalogError = 15
        };

        public class BitField
        {
            /// <summary>
            /// Raw fault mask: bit n set means the event whose enum value is n is active.
            /// </summary>
            UInt32 Data;
            /// <summary>
            /// Per-event counters indexed by bit offset; 32 entries so every mask bit has a slot.
            /// </summary>
            byte[] CountData;


            public BitField()
            {
                Data = 0;

                string[] names = Enum.GetNames(typeof(BitFieldEnum));
                int count = names.Length;
                CountData = new byte[32];
                // One event per enum name, its offset equal to its position in the name list.
                bits = new  BitEventType[count];

                for (int i = 0; i < count; i++)
                {
                    bits[i] = new BitEventType(names[i], i);
                }

            }

            /// <summary>
            /// One named fault, with a fixed bit offset plus the active flag and count that Parse
            /// copies in.
            /// </summary>
            public class BitEventType
            {
                string name;
                bool active;
                byte count;
                int offset;

                public BitEventType (string name, int offset, bool active = false, byte count = 0)
                {
                    this.name = name;
                    this.active = active;
                    this.count = count;
                    this.offset = offset;
                }

                public bool Active
                {
                    get { return active; }
                    set { active = value; }
                }

                public byte Count
                {
                    get { return count; }
                    set { count = value; }
                }

                public int Offset
                {
                    get { return offset; }
                }


                public override string ToString()
                {
                    string eventInfo = "Event Name: " + name + "\t";
                    eventInfo += "Active: " + active.ToString() + "\t";
                    eventInfo += "Count: " + count.ToString();

                    return eventInfo;
                }

            }

            /// <summary>
            /// Refreshes each event from the current mask and counters; e.g. Data = 0x11 makes
            /// Jamming (bit 0) and Temp (bit 4) active. It runs only from ToString, so Active and
            /// Count are stale until then.
            /// </summary>
            private void Parse()
            {
                foreach (BitEventType x in bits)
                {
                    x.Active = Convert.ToBoolean((Data >> x.Offset) & 0x1);
                    x.Count = CountData[x.Offset];
                }
            }

            private BitEventType[] bits;

            public UInt32 BitFieldData
            {
                set { Data = value; }
                get { return Data; }
            }

            /// <summary>
            /// A replacement array needs at least 16 entries, since Parse indexes it by each event
            /// offset up to 15.
            /// </summary>
            public byte[] BitCountData
            {
                set { CountData = value; }
                get { return CountData; }
            }

            /// <summary>
            /// Counts any set bit, including bits 16 to 31, which have no event.
            /// </summary>
            public bool Error
            {
                get
                {
                    if (Data != 0)
                        return true;

                    return false;
                }

            }

            /// <summary>
            /// Lists only active events, one per line. If only unnamed high bits are set, e.g. Data
            /// = 0x10000, Error is true yet the list is empty.
            /// </summary>
            public override string ToString()
            {
                if (Error)
                {
                    Parse();
                    string activeEvents = string.Empty;

                    foreach (BitEventType x in bits)
                    {
                        activeEvents += x.Active ? (x.ToString() + "\n") : "";
                    }

                    return activeEvents;

                }
                return "No Error";
            }

        }


    }
}
