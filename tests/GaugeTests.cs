/*
 * Plays servo gauges against simulator values. A gauge must get its roll and pitch servo commands
 * and have them zeroed once the values stop changing. It must keep working, with a warning, when
 * its list file is gone. A value beyond the servo's range must not burn the processor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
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
                // Roll 12.3 is expected as bytes 0 and 120, not 123, and pitch 5 as bytes 0 and
                // 50; both writes are looked for under vendor 0x0D51.
                Assert.True(Cockpit.Until(() => HIDDLLInterface.Written(0x0D51, 0x0201).Any(w => w[2] == 7 && w[3] == 0 && w[4] == 50)));
                // The oldest recorded write for this gauge, across the whole run, must carry 0x44
                // in byte 2.
                Assert.Equal(0x44, HIDDLLInterface.Written(0x0D51, 0x0201)[0][2]);
                Assert.Equal("Pitch and Roll", c.Get<List<Gauge>>("ListGauges").Single().Gauge_Func);
                // phi and theta stay as set, so a command 1 write is expected within 4 s.
                Assert.True(Cockpit.Until(() => HIDDLLInterface.Written(0x0D51, 0x0201).Any(w => w[2] == 1), 4000), "servo 1 was not zeroed");
                Assert.True(c.On(() => c.Form.Visible));
            }
        }

        [Fact]
        public void Gauge_WithoutItsList_WarnsAndStillDrivesItsServos()
        {
            using (var c = new Cockpit())
            {
                // The file is moved after the window has opened, so the expected warning counts on
                // the list being read when the gauge reports; the finally block restores it.
                File.Move("gaugelist.txt", "gaugelist.txt.away");
                try
                {
                    // Writes are kept across tests, so only the ones made after this count are
                    // checked.
                    int before = HIDDLLInterface.Written(0x0D51, 0x0201).Length;
                    c.Update("uf sim/flightmodel/position/theta 5");
                    int h = c.Plug(0x0201);
                    c.Report(h, 0);
                    Form box = null;
                    Assert.True(Cockpit.Until(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != c.Form)) != null), "no warning");
                    box.Invoke((Action)box.Close);
                    Assert.True(Cockpit.Until(() => HIDDLLInterface.Written(0x0D51, 0x0201).Skip(before).Any(w => w[2] == 7 && w[4] == 50)));
                    Assert.True(c.On(() => c.Form.Visible));
                }
                finally
                {
                    File.Move("gaugelist.txt.away", "gaugelist.txt");
                }
            }
        }

        [Fact]
        public void Gauge_ValueOutOfServoRange_KeepsItsPace()
        {
            using (var c = new Cockpit())
            {
                c.Update("uf sim/flightmodel/position/indicated_airspeed 4000");
                c.Plug(0x0200);
                Thread.Sleep(1000);
                TimeSpan before = Process.GetCurrentProcess().TotalProcessorTime;
                Thread.Sleep(1000);
                TimeSpan used = Process.GetCurrentProcess().TotalProcessorTime - before;
                // Process-wide CPU time over one second of sleep must stay under 500 ms; the first
                // second gives the gauge time to start.
                Assert.True(used < TimeSpan.FromMilliseconds(500), used.ToString());
            }
        }
    }
}
