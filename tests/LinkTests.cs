/*
 * Tests the program's X-Plane link and shutdown through the Cockpit and Simulator helpers: status
 * labels when no simulator answers, the subscription lines sent on connect, how received updates
 * are stored, recovery from split reads, and what Close stops. Each test holds its Cockpit in a
 * using block, so it is disposed even when an assertion fails, and reads program fields by name
 * through Get.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DORNEVIK.G1000.XPControl;
using Stubs;
using TRCDev.Devices;
using Xunit;

namespace XPControl.Tests
{
    public class LinkTests
    {
        [Fact]
        public void Start_ShowsNotConnectedOnRed_AndKeepsRetrying()
        {
            using (var c = new Cockpit(simulator: false))
            {
                // Every status label starts red while no simulator listens.
                Assert.True(c.On(() => c.Form.Visible));
                Assert.Equal("X-Plane : Not Connected", c.On(() => c.Get<ToolStripStatusLabel>("statusXPlane").Text));
                Assert.Equal(Color.Red, c.Back("statusXPlane"));
                Assert.Equal(Color.Red, c.Back("statusPFD"));
                Assert.Equal(Color.Red, c.Back("statusMFD"));
                Assert.Equal(Color.Red, c.Back("statusAudio"));

                int subs = 0;
                // The simulator starts only after the program is up, so any line it receives
                // proves the program kept trying to connect.
                using (new Simulator(5040, line => subs++))
                    Assert.True(Cockpit.Until(() => subs > 0), "the program did not retry the link");
            }
        }

        [Fact]
        public void Link_SubscribesStoresSubscribedUpdatesAndReconnects()
        {
            using (var c = new Cockpit())
            {
                Assert.True(Cockpit.Until(() => c.Back("statusXPlane") == Color.Green));
                Assert.Equal("X-Plane : 127.0.0.1", c.On(() => c.Get<ToolStripStatusLabel>("statusXPlane").Text));
                // 25 datarefs of its own and the 9 non-empty LED settings, two of which share one.
                Assert.Equal(34, c.Sent.Count(s => s.StartsWith("sub ")));
                // Subscription lines name only the dataref, with no "=" and no value.
                Assert.Contains("sub sim/cockpit/electrical/battery_on", c.Sent);
                // The shared dataref is subscribed twice, so duplicates are not merged.
                Assert.Equal(2, c.Count("sub sim/cockpit2/radios/actuators/audio_com_selection"));
                Assert.DoesNotContain(c.Sent, s => s.Contains("=") || s.Trim() == "sub");

                // An update for an unsubscribed dataref must be ignored rather than added to the
                // table.
                c.Update("uf sim/flightmodel/position/indicated_airspeed 120.4", "ui sim/not/a/subscribed/dataref 5");
                // The test expects an airspeed of 120.4 to be stored as 1200.
                Assert.Equal(1200, c.Get<double[]>("TabVal")[0]);
                Assert.False(c.Get<Dictionary<string, int>>("SubscriptionInt").ContainsKey("sim/not/a/subscribed/dataref"));

                c.Simulator.Drop();
                // A second battery subscription shows the program reconnected and subscribed again
                // after the drop.
                Assert.True(Cockpit.Until(() => c.Count("sub sim/cockpit/electrical/battery_on") == 2), "the program did not reconnect");
            }
        }

        [Fact]
        public void Link_StoresUpdatesPastAShortReadAndAReadStartingMidMessage()
        {
            using (var c = new Cockpit())
            {
                c.Update("ui a/b 3");
                // This read begins with the tail of an earlier message, and the program must still
                // find the update after it (stored as 1300).
                c.Update("ubscribed/dataref 5uf sim/flightmodel/position/indicated_airspeed 130.0");
                Assert.True(Cockpit.Until(() => c.Get<double[]>("TabVal")[0] == 1300));
                // One battery subscription means the broken read did not force a reconnect.
                Assert.Equal(1, c.Count("sub sim/cockpit/electrical/battery_on"));
            }
        }

        [Fact]
        public void Close_HaltsDevicesStopsGaugesAndClosesTheLink()
        {
            using (var c = new Cockpit())
            {
                c.Plug(0x02AD);
                c.Plug(0x0286);
                c.Plug(0x0200);
                var pfd = c.Get<PFD>("pfd");
                var alti = c.Get<ALTI>("Alti0");
                // Single fails unless exactly one gauge was created.
                var gauge = c.Get<List<Gauge>>("ListGauges").Single();
                Assert.True(alti.Running);

                c.Close();

                Assert.False(alti.Running);
                Assert.True(gauge.thGauge.Join(5000), "the gauge did not stop");
                foreach (string name in new[] { "PfdThread", "RecThread" })
                    Assert.True(((Thread)typeof(PFD).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(pfd)).Join(5000));
                TcpClient link = c.Get<TcpClient>("XPClient");
                // After Close the socket may be gone or just disconnected, and either passes.
                Assert.True(link.Client == null || !link.Client.Connected);
            }
        }
    }
}
