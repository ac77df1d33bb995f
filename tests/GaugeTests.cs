using System.Collections.Generic;
using System.Linq;
using DORNEVIK.G1000.XPControl;
using Xunit;

namespace XPControl.Tests
{
    public class GaugeTests
    {
        [Fact]
        public void Gauge_WritesRollAndPitchToItsServos_AndZeroesThemWhenUnchanged()
        {
            using (var c = new Cockpit())
            {
                c.Update("uf sim/flightmodel/position/phi 12.3", "uf sim/flightmodel/position/theta 5");
                int h = c.Plug(0x0201);
                c.Report(h, 0);

                // Roll x10 on servo 1 (command 6) and pitch x10 on servo 2 (command 7), big-endian.
                Assert.True(Cockpit.Until(() => HIDDLLInterface.Written(0x0D51, 0x0201).Any(w => w[2] == 6 && w[3] == 0 && w[4] == 120)));
                Assert.True(Cockpit.Until(() => HIDDLLInterface.Written(0x0D51, 0x0201).Any(w => w[2] == 7 && w[3] == 0 && w[4] == 50)));
                Assert.Equal(0x44, HIDDLLInterface.Written(0x0D51, 0x0201)[0][2]);
                Assert.Equal("Pitch and Roll", c.Get<List<Gauge>>("ListGauges").Single().Gauge_Func);
                Assert.True(Cockpit.Until(() => HIDDLLInterface.Written(0x0D51, 0x0201).Any(w => w[2] == 1), 4000), "servo 1 was not zeroed");
                Assert.True(c.On(() => c.Form.Visible));
            }
        }
    }
}
