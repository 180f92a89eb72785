namespace CcLinker.Tests
{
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
                rig.Press("Faild!", "OK");
                rig.Shows("Missing!", 2);
                rig.Press("Faild!", "Cancel");
                rig.Press("", "OK");
                rig.Ended();
            }
        }
    }
}
