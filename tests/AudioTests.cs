/*
 * Plays the audio panel and checks that each press sends its command once, that a button with an
 * empty setting sends nothing, and that the COM1 audio selection lights its lamp.
 */
using System.Drawing;
using System.Linq;
using System.Threading;
using DORNEVIK.G1000.XPControl;
using Xunit;

namespace XPControl.Tests
{
    public class AudioTests
    {
        [Fact]
        public void Audio_SendsEachButtonsCommandOnce_AndLightsItsLamps()
        {
            using (var c = new Cockpit())
            {
                c.Update("ui sim/cockpit2/radios/actuators/audio_selection_com1 1");
                int h = c.Plug(0x02B0);
                Assert.Equal(Color.Green, c.Back("statusAudio"));

                // Tel (its setting is empty), then MicCom1, each pressed and released.
                foreach (byte[] press in new[] { new byte[] { 0, 194, 0, 0, 4 }, new byte[] { 0, 194, 1 } })
                {
                    c.Report(h, press);
                    Thread.Sleep(100);
                    c.Report(h, 0, 194);
                    Thread.Sleep(100);
                }
                Assert.True(Cockpit.Until(() => c.Count("cmd once sim/audio_panel/transmit_audio_com1") == 1));
                c.Report(h, 0, 194);
                Thread.Sleep(300);
                // Exactly one cmd line is expected over the whole run: the Tel press with its
                // empty setting and every release send nothing.
                Assert.Single(c.Sent, s => s.StartsWith("cmd "));

                // The lamp is looked for in writes recorded under vendor 0x0D59, not the vendor
                // the panel was plugged with: byte 1 equal to 0x01 with bit 0x08 of byte 3 set.
                Assert.True(Cockpit.Until(() => HIDDLLInterface.Written(0x0D59, 0x02B0).Any(w => w[1] == 0x01 && (w[3] & 0x08) != 0)), "LED_Com1 is not lit");
            }
        }
    }
}
