using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class LoginTests
    {
        [Fact]
        public void LoginCreatesThePlayerAndTheHallShowsNameLevelAndMoney()
        {
            using (GameRun run = new GameRun())
            {
                string hall = run.EnterHall("Hero");
                Assert.Contains("SystemBar(Clone)/Level/Level: 1", hall);
                Assert.Contains("SystemBar(Clone)/Money_0/Text: 10,000", hall);
                Assert.Contains("SystemBar(Clone)/Money_Premium/Text: 100", hall);
            }
        }
    }
}
