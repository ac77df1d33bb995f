using TRCDev.Devices;
using Xunit;

namespace XPControl.Tests
{
    public class InstrumentTests
    {
        [Fact]
        public void Altimeter_GetsAltitudeAndPressure_AndSendsEachKnobStepOnce()
        {
            using (var c = new Cockpit())
            {
                c.Update("uf sim/cockpit2/gauges/indicators/altitude_ft_pilot 1234.6", "uf sim/cockpit2/gauges/actuators/barometer_setting_in_hg_pilot 29.92");
                int h = c.Plug(0x0286);
                c.Report(h, 0, 0, 0);
                var alti = c.Get<ALTI>("Alti0");
                // 1234.6 ft is rounded to 1235, and 29.92 inHg converts to about 1013.2 hPa.
                Assert.Equal(1235, alti.TargetAlt);
                Assert.InRange(alti.TargetPressure, 1013.1, 1013.3);

                c.Report(h, 0, 0, 1);
                c.Report(h, 0, 0, 2);
                // Step up, step down, then rest: one barometer_up and one barometer_down are
                // expected, and the rest report sends neither.
                c.Report(h, 0, 0, 0);
                Assert.True(Cockpit.Until(() => c.Count("cmd once sim/instruments/barometer_down") == 1));
                Assert.Equal(1, c.Count("cmd once sim/instruments/barometer_up"));
            }
        }

        [Fact]
        public void Altimeter_ReadBeforeTheLink_LeavesTheProgramRunning()
        {
            using (var c = new Cockpit(simulator: false))
            {
                int h = c.Plug(0x0286);
                // A byte 2 of 1 is a knob step up, made here with no simulator to send it to;
                // Dispose fails the test on any exception that reaches
                // Application.ThreadException.
                c.Report(h, 0, 0, 1);
                Assert.True(c.On(() => c.Form.Visible));
            }
        }

        [Fact]
        public void WetCompass_GetsMagneticHeading()
        {
            using (var c = new Cockpit())
            {
                c.Update("uf sim/flightmodel/position/mag_psi 123.5");
                int h = c.Plug(0x028A);
                c.Report(h, 0);
                // The heading is passed on as 123.5, unrounded.
                Assert.Equal(123.5, c.Get<WC>("WetCompass").Bearing);
            }
        }

        [Fact]
        public void Vor1_GetsDeflectionsAndFlags_AndKeepsThemPastTwoAndAHalfDots()
        {
            using (var c = new Cockpit())
            {
                c.Update("uf sim/cockpit2/radios/indicators/nav1_hdef_dots_pilot 1.0", "uf sim/cockpit2/radios/indicators/nav1_vdef_dots_pilot -0.5",
                    "ui sim/cockpit2/radios/indicators/nav1_flag_from_to_pilot 1", "ui sim/cockpit2/radios/indicators/nav1_display_vertical 1");
                int h = c.Plug(0x028D);
                c.Report(h, 0);
                var vor = c.Get<VOR1>("Vor1");
                // 1.0 dot is expected as 51, and -0.5 dot as -25.
                Assert.Equal(51, vor.LocValue);
                Assert.Equal(-25, vor.GlideValue);
                Assert.Equal(1, vor.NavPos);
                Assert.Equal(1, vor.GSPos);
                Assert.Equal("1", c.Text("txtNavFromTo"));

                // 3.0 dots is past two and a half, so the deflection and the from/to flag, updated
                // to 2 in the same pass, must both keep their earlier values.
                c.Update("uf sim/cockpit2/radios/indicators/nav1_hdef_dots_pilot 3.0", "ui sim/cockpit2/radios/indicators/nav1_flag_from_to_pilot 2");
                c.Report(h, 0);
                Assert.Equal(51, vor.LocValue);
                Assert.Equal(1, vor.NavPos);
                Assert.Equal("1", c.Text("txtNavFromTo"));
            }
        }

        [Fact]
        public void Heading_GetsMagneticHeading_AndSendsEachBugChangeOnce()
        {
            using (var c = new Cockpit())
            {
                c.Update("uf sim/flightmodel/position/mag_psi 200");
                int h = c.Plug(0x0288);
                // Bytes 2 and 3 give a bug of 1*256 + 14 = 270; the repeated report must not send
                // it again, and 15 gives 271.
                c.Report(h, 0, 0, 1, 14);
                c.Report(h, 0, 0, 1, 14);
                c.Report(h, 0, 0, 1, 15);
                Assert.Equal(200, c.Get<HDG>("Hdg").Bearing);
                Assert.True(Cockpit.Until(() => c.Count("set sim/cockpit/autopilot/heading_mag2 271") == 1));
                Assert.Equal(1, c.Count("set sim/cockpit/autopilot/heading_mag2 270"));
            }
        }

        [Fact]
        public void Hobbs_FollowsTheBattery_OnReadsAndOnUpdates()
        {
            using (var c = new Cockpit())
            {
                c.Update("ui sim/cockpit/electrical/battery_on 1");
                int h = c.Plug(0x02D8);
                c.Report(h, 0);
                var hobbs = c.Get<Hobbs>("hobbs");
                Assert.True(hobbs.MasterSwitch);

                c.Update("ui sim/cockpit/electrical/battery_on 0");
                // No report follows the battery update, so the switch must follow updates alone.
                Assert.False(hobbs.MasterSwitch);
            }
        }
    }
}
