namespace CcLinker.Tests
{
    using System.Linq;
    using Xunit;

    public class FindingTests
    {
        [Fact]
        public void WithNoAdapterOkSearchesAgainAndCancelExits()
        {
            using (Rig rig = new Rig())
            {
                rig.Shows("Searching");
                rig.Shows("Missing!");
                // OK on the failure box searches again.
                rig.Press("Faild!", "OK");
                rig.Shows("Missing!", 2);
                rig.Press("Faild!", "Cancel");
                // After Cancel, the untitled box must be answered before the form ends.
                rig.Press("", "OK");
                rig.Ended();
            }
        }

        [Fact]
        public void FindsTheAdapterResetsTheCalculatorAndPolls()
        {
            using (Rig rig = new Rig(""))
            {
                rig.Shows("Found:" + Rig.Port + "\r\nReady");
                // Waiting for the poll first ensures at least three frames are logged before
                // Take(3).
                rig.Logged("06 05 30 30 30 37 30");
                // The order matters: parameters, then reset, then the first poll.
                Assert.Equal(new[] { "C0 3F 1C E3 B9 46 07 F8 7F 80", "06 18 30 31 30 36 46", "06 05 30 30 30 37 30" }, rig.Log.Take(3));
            }
        }
    }
}
