/*
 * Checks that RadarBuiltInTest reads measurement values from a JSON object and formats them, and
 * that its BitField reports an active fault with its count. Parse accepts only non-empty objects.
 */
using Newtonsoft.Json.Linq;
using SOLNODOR;
using Xunit;

namespace Tests
{
    public class RadarBuiltInTestTests
    {
        [Fact]
        public void ParseShowsMeasurementsAndActiveFaults()
        {
            var bit = new RadarBuiltInTest();
            // currentmA is not a number, and tempDeg, VnegmV and TxRfPdBm carry raw values whose
            // displayed forms are asserted below.
            var json = JObject.Parse("{\"jamming_angle\":12.5,\"currentmA\":\"bad\",\"VmainmV\":12000,\"tempDeg\":300,\"VnegmV\":5000,\"TxRfPdBm\":1000}");

            Assert.True(bit.Parse(json));
            var full = bit.ToString(false);
            Assert.Contains("Angle: 12.5 deg", full);
            // The unreadable current is shown as 0 instead of failing the parse.
            Assert.Contains("Current: 0 mA", full);
            Assert.Contains("Main Voltage: 12000 mV", full);
            Assert.Contains("Temperature: -128 deg", full);
            Assert.Contains("Nnegative Voltage: -5000 mV", full);
            Assert.Contains("Tx Power: 9.5 dBm", full);
            // With no fault bit set, the short form reports No Error.
            Assert.Equal("BIT result: \nNo Error", bit.ToString(true));
            Assert.False(bit.Error);

            var field = new RadarBuiltInTest.BitField();
            var counts = new byte[32];
            counts[(int)RadarBuiltInTest.BitFieldEnum.Temp] = 3;
            field.BitCountData = counts;
            // Only the Temp bit is set, with count 3 at the same index, so Error turns true and
            // ToString lists just that entry.
            field.BitFieldData = 1u << (int)RadarBuiltInTest.BitFieldEnum.Temp;
            Assert.True(field.Error);
            Assert.Equal("Event Name: Temp\tActive: True\tCount: 3\n", field.ToString());
        }

        [Fact]
        public void ParseRefusesNonObjectsAndEmptyObjects()
        {
            var bit = new RadarBuiltInTest();
            Assert.False(bit.Parse(new JArray(1, 2)));
            Assert.False(bit.Parse(new JObject()));
        }
    }
}
