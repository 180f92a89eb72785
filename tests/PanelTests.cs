namespace CcLinker.Tests
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using Xunit;

    public class PanelTests
    {
        /// <summary>
        /// Frames as the rig logs them, in hex.
        /// </summary>
        private const string Reset = "06 18 30 31 30 36 46";
        private const string Poll = "06 05 30 30 30 37 30";

        [Fact]
        public void AcReturnsTheCalculatorToStandby()
        {
            using (Rig rig = new Rig(""))
            {
                rig.Shows("Ready");
                rig.Xdotool("CancelButton", "click 1");
                rig.Shows("Standby");
                // One reset at start-up and one for AC.
                rig.Logged(Reset, 2);
            }
        }

        [Fact]
        public void CtrlRightClickOnAcOpensAndClosesTheDebugPanel()
        {
            using (Rig rig = new Rig(""))
            {
                rig.Shows("Ready");
                // Ctrl is held down around a right click (button 3).
                rig.Xdotool("CancelButton", "keydown ctrl click 3 keyup ctrl");
                Rig.Until(() => rig.Size == new Size(615, 335), "the wide form");
                rig.Click("ParameterSetButton");
                // Waits until bytes have arrived. The hex box must decode to exactly the text box,
                // so both show the same bytes.
                Rig.Until(() => rig.Box("RcvTextBox") != "", "the banner in the text box");
                string hex = rig.Box("RcvHexBox");
                Assert.StartsWith("0D 0A 43 ", hex);
                string text = Encoding.ASCII.GetString(hex.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(h => Convert.ToByte(h, 16)).ToArray());
                Assert.Equal(text, rig.Box("RcvTextBox"));
                rig.Xdotool("CancelButton", "keydown ctrl click 3 keyup ctrl");
                Rig.Until(() => rig.Size == new Size(315, 335), "the narrow form");
                // Closing the panel clears both boxes.
                Assert.Equal("", rig.Box("RcvHexBox") + rig.Box("RcvTextBox"));
            }
        }

        [Fact]
        public void TheSideButtonSendsTheTimingParameters()
        {
            using (Rig rig = new Rig(""))
            {
                rig.Shows("Ready");
                rig.Type("ClkBox", "100");
                rig.Type("timer1intervalBox", "50");
                rig.Click("ParameterSetButton");
                // The clock byte is followed by its complement: 100 is 0x64 then 0x9B, just as the
                // default frame has 0xB9 then 0x46.
                rig.Logged("C0 3F 1C E3 64 9B 07 F8 7F 80");
                Assert.Equal(50, rig.On(() => rig.Get<Timer>("timer1").Interval));
                rig.Type("ClkBox", "300");
                rig.Click("ParameterSetButton");
                // 300 does not fit the one byte shown above, and the error box must appear.
                Assert.StartsWith("Code 04", rig.Press("", "OK"));
                // One more poll than already seen proves polling resumes after the error.
                rig.Logged(Poll, rig.Log.Count(line => line == Poll) + 1);
                // Only the start-up frame and the frame for 100 are sent, never one for 300.
                Assert.Equal(2, rig.Log.Count(line => line.StartsWith("C0")));
            }
        }
    }
}
