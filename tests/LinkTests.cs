using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Stubs;
using Xunit;

namespace XPControl.Tests
{
    public class LinkTests
    {
        private static Color Back(Cockpit c, string label)
        {
            return c.On(() => c.Get<ToolStripStatusLabel>(label).BackColor);
        }

        [Fact]
        public void Start_ShowsNotConnectedOnRed_AndKeepsRetrying()
        {
            using (var c = new Cockpit(simulator: false))
            {
                Assert.True(c.On(() => c.Form.Visible));
                Assert.Equal("X-Plane : Not Connected", c.On(() => c.Get<ToolStripStatusLabel>("statusXPlane").Text));
                Assert.Equal(Color.Red, Back(c, "statusXPlane"));
                Assert.Equal(Color.Red, Back(c, "statusPFD"));
                Assert.Equal(Color.Red, Back(c, "statusMFD"));
                Assert.Equal(Color.Red, Back(c, "statusAudio"));

                int subs = 0;
                using (new Simulator(5040, line => subs++))
                    Assert.True(Cockpit.Until(() => subs > 0), "the program did not retry the link");
            }
        }
    }
}
