using System.Drawing;
using System.Threading;
using DORNEVIK.G1000.XPControl;
using Xunit;

namespace XPControl.Tests
{
    public class BezelTests
    {
        private const int Pfd = 0x02AD;
        private const int Mfd = 0x02AC;

        [Fact]
        public void Pfd_SendsPressesAndTurns_FlipsComNav_AndIgnoresOtherVendors()
        {
            using (var c = new Cockpit())
            {
                c.Update("uf sim/cockpit/autopilot/heading_mag 90", "ui sim/cockpit2/radios/actuators/com1_standby_frequency_khz 121995");
                // This device has the same product but vendor 0x1234, so its report must leave the
                // PFD status red.
                int other = c.Plug(Pfd, 0x1234);
                c.Report(other, 0, 193, 4);
                Assert.Equal(Color.Red, c.Back("statusPFD"));

                int h = c.Plug(Pfd);
                Assert.Equal(Color.Green, c.Back("statusPFD"));
                Assert.True(c.Connected());

                // AP; the press is sent by the bezel timer, with no further report.
                c.Report(h, 0, 193, 4);
                // Nine bytes are shown: the three reported, then zeros.
                Assert.Equal("0 193 4 0 0 0 0 0 0 ", c.Text("rawP193"));
                Assert.True(Cockpit.Until(() => c.Count("cmd once sim/GPS/g1000n1_ap") > 0));
                // The press is held with no release, so 300 ms later the count must still be one.
                Thread.Sleep(300);
                Assert.Equal(1, c.Count("cmd once sim/GPS/g1000n1_ap"));

                // Heading knob three steps up and range knob one step up, then small COM knob two
                // detents up.
                c.Report(h, 0, 195, 0, 0, 0, 0, 6, 0, 2);
                Assert.Equal("0 195 0 0 0 0 6 0 2 ", c.Text("rawP195"));
                // Heading 90 plus three steps gives 93.
                Assert.True(Cockpit.Until(() => c.Count("set sim/cockpit/autopilot/heading_mag 93") == 1));
                Assert.True(Cockpit.Until(() => c.Count("cmd once sim/GPS/g1000n1_range_up") == 1));
                c.Report(h, 0, 194, 0, 0, 0, 0, 4);
                // Two detents up from 121995 wrap within 121 MHz: 121995, then 121000, then
                // 121005.
                Assert.True(Cockpit.Until(() => c.Count("set sim/cockpit2/radios/actuators/com1_standby_frequency_khz 121005") == 1));
                // The simulator echoes the new frequency; one detent down.
                c.Update("ui sim/cockpit2/radios/actuators/com1_standby_frequency_khz 121005");
                c.Report(h, 0, 194, 0, 0, 0, 0, 2);
                // One detent down from the echoed 121005 gives 121000.
                Assert.True(Cockpit.Until(() => c.Count("set sim/cockpit2/radios/actuators/com1_standby_frequency_khz 121000") == 1));

                // NAV push, release, COM push.
                c.Report(h, 0, 193, 0, 0, 0, 0, 1);
                Assert.True(Cockpit.Until(() => c.Text("txtComNav") == "1 / 2"));
                c.Report(h, 0, 193);
                Thread.Sleep(200);
                c.Report(h, 0, 193, 0, 0, 0, 0, 4);
                Assert.True(Cockpit.Until(() => c.Text("txtComNav") == "2 / 2"));

                HIDDLLInterface.Unplug(h);
                // The unplug message is handled later on the window's thread, so the red status is
                // waited for.
                Assert.True(Cockpit.Until(() => c.Back("statusPFD") == Color.Red));
            }
        }

        [Fact]
        public void Mfd_SendsItsOwnCommands_AndLeavesComNavAlone()
        {
            using (var c = new Cockpit())
            {
                int h = c.Plug(Mfd);
                Assert.Equal(Color.Green, c.Back("statusMFD"));
                Assert.True(c.Connected());

                // ENT, release, NAV push.
                c.Report(h, 0, 193, 0, 0, 0, 64);
                Assert.Equal("0 193 0 0 0 64 0 0 0 ", c.Text("rawM193"));
                Assert.True(Cockpit.Until(() => c.Count("cmd once sim/GPS/g1000n3_ent") == 1));
                c.Report(h, 0, 193);
                Thread.Sleep(200);
                c.Report(h, 0, 193, 0, 0, 0, 0, 1);
                Assert.True(Cockpit.Until(() => c.Count("cmd once sim/GPS/g1000n3_nav12") == 1));
                // The MFD's NAV push must leave the COM/NAV text empty.
                Assert.Equal("", c.Text("txtComNav"));
            }
        }

        [Fact]
        public void Pfd_PluggedBeforeTheStart_Works()
        {
            int h = HIDDLLInterface.Plug(Cockpit.Vendor, Pfd);
            try
            {
                using (var c = new Cockpit())
                {
                    Assert.Equal(Color.Green, c.Back("statusPFD"));
                    c.Report(h, 0, 193, 4);
                    Assert.Equal("0 193 4 0 0 0 0 0 0 ", c.Text("rawP193"));
                    Assert.True(Cockpit.Until(() => c.Count("cmd once sim/GPS/g1000n1_ap") == 1));
                    HIDDLLInterface.Unplug(h);
                    Assert.True(Cockpit.Until(() => c.Back("statusPFD") == Color.Red));
                }
            }
            finally
            {
                // The device is unplugged again here because this handle was plugged directly
                // rather than through Cockpit, whose disposal unplugs only its own; a second
                // unplug of a forgotten handle removes nothing.
                HIDDLLInterface.Unplug(h);
            }
        }
    }
}
