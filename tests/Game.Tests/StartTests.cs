/*
 * Starts the client with false passed to GameRun and expects the login screen rather than the
 * hall. Escape then opens a quit box, and confirming it must set QuitRequested.
 */
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void StartShowsTheLoginButtonAndEscapeThenOkQuits()
        {
            using (GameRun run = new GameRun(false))
            {
                run.WaitFor("Panel/ButtonLogin");
                Assert.Contains("LoginDefault(Clone)/Panel/ButtonLogin", run.Show());
                Assert.Contains(": Log in", run.Show());

                run.Command("key Escape");
                // Lets frames run so the box can open before its text is read.
                run.Frames(0.3);
                string box = run.WaitFor("ButtonOK");
                Assert.Contains("Quit the game?", box);
                run.Command("click ButtonOK");
                run.Frames(0.3);
                Assert.True(run.QuitRequested);
            }
        }
    }
}
