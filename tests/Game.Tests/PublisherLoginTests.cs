using GameServer;
using Xunit;

namespace Game.Tests
{
    /// <summary>The logins of the other publishers' builds (jobs A2, A3): each signs in through its outside service's
    /// stand-in and reaches the create-player screen through the stand-in server.</summary>
    [Collection("Engine")]
    public class PublisherLoginTests
    {
        /// <summary>The launch argument, handed to CS.Environment after boot (the run's own command line is the test
        /// host's) and before the login stage reads it.</summary>
        static void Launch(GameRun run, string arguments)
        {
            object environment = run.Type("CS.Environment").GetProperty("Instance").GetValue(null);
            environment.GetType().GetMethod("SetArguments").Invoke(environment, new object[] { arguments });
        }

        /// <summary>Signed in as the QQ profile table's under-age account.</summary>
        [Fact]
        public void QQGameLoginRequestsTheProfileAndLogsInWithTheQQId()
        {
            using (GameRun run = new GameRun(true, r =>
            {
                r.SetStatic("CS.Defines", "PUBLISHER", "PUB_YQ_QQ");
                r.SetStatic("CS.QQGameOpenAPI", "API_BASE_URLS", new[] { r.Server.QQ.BaseUrl });
            }))
            {
                Launch(run, "ID=10003&Key=k1");
                run.WaitFor("ButtonCreate");
                Assert.Contains("qqgame_get_user_info.php?openid=10003&openkey=k1", run.ServerLog);
                Assert.Equal("qqgame", run.Server.Accounts["10003"].Info.mChannel);
                // The profile table's under-age account (fcm 1) gets the anti-addiction notice in the hall.
                run.Command("type InputField Hero");
                run.Command("click ButtonCreate");
                string screen = run.WaitFor("AntiAddiction(Clone)/Panel/Title: Verify your identity");
                Assert.Contains("AntiAddiction(Clone)/Panel/ButtonOK/Text: Verify", screen);
            }
        }

        /// <summary>Without a channel argument the build asks the 4399 box's SDK (the native stand-in) for the sign-in;
        /// with one (7k7k) it logs in from the launch argument alone.</summary>
        [Theory]
        [InlineData("", "4399_player", "4399")]
        [InlineData("channel=7k7k&uid=u7&adult=1&time=1&tag_0=a&tag_1=b&tag_2=c&sign=s", "7k7k_u7", "7k7k")]
        public void UnitedLoginSignsInThroughTheSdkOrTheLaunchArgument(string arguments, string account, string channel)
        {
            using (GameRun run = new GameRun(true, r => r.SetStatic("CS.Defines", "PUBLISHER", "PUB_YQ_UNITED")))
            {
                Launch(run, arguments);
                run.WaitFor("ButtonCreate");
                Assert.Equal(channel, run.Server.Accounts[account].Info.mChannel);
            }
        }
    }
}
