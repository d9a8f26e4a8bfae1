using System.Linq;
using System.Net.Sockets;
using CS;
using GameServer;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, which the shared console and current
    /// directory of GameRun require.
    /// </summary>
    [Collection("Engine")]
    public class LoginTests
    {
        [Fact]
        public void LoginCreatesThePlayerAndTheHallShowsNameLevelAndMoney()
        {
            using (GameRun run = new GameRun())
            {
                // A new player starts at level 1 with 10,000 silver and 100 gold.
                string hall = run.EnterHall("Hero");
                Assert.Contains("SystemBar(Clone)/Level/Level: 1", hall);
                Assert.Contains("SystemBar(Clone)/Money_0/Text: 10,000", hall);
                Assert.Contains("SystemBar(Clone)/Money_Premium/Text: 100", hall);
            }
        }

        /// <summary>An empty name never reaches the server; a taken one is refused by it (ERR_PLAYER_ALREADY_EXIST).</summary>
        [Fact]
        public void CreatePlayerRefusesAnEmptyNameOnTheScreenAndATakenNameThroughTheServer()
        {
            using (GameRun run = new GameRun())
            {
                // Another account owns "Taken" before the game tries to create a player with that
                // name.
                lock (run.Server.Lock)
                {
                    Account other = run.Server.GetOrCreateAccount("other");
                    other.Player = new ServerPlayer(other, "Taken");
                }
                run.WaitFor("ButtonLogin");
                run.Command("click ButtonLogin");
                run.WaitFor("ButtonCreate");
                // The input is still empty; the screen refuses it, and no create message reaches
                // the server log.
                run.Command("click ButtonCreate");
                run.WaitFor("Message: Names must be 3 to 16 characters long.");
                Assert.DoesNotContain("MSG_PLAYER_CREATE", run.ServerLog);
                run.Command("click ButtonOK");
                run.Command("type InputField Taken");
                run.Command("click ButtonCreate");
                run.WaitFor("Message: Could not create the player: The name is already taken.");
                // The sign-in's default account "player" is still left without a player after the
                // refusal.
                Assert.Null(run.Server.Accounts["player"].Player);
            }
        }

        [Fact]
        public void ALoginTheLoginServerRefusesShowsItsMessageWithItsTime()
        {
            using (GameRun run = new GameRun())
            {
                lock (run.Server.Lock)
                    run.Server.GetOrCreateAccount("player").BannedUntil = Server.Now + 2 * 86400 + 3 * 3600 + 30 * 60 + 30;
                run.WaitFor("ButtonLogin");
                run.Command("click ButtonLogin");
                run.WaitFor("Message: Your account is banned for 2d3h30m");
                Assert.DoesNotContain("MSG_PLAYER_LOGIN", run.ServerLog);
            }
        }

        /// <summary>Capacity 1, held by a login the test makes itself: the game waits in the queue until it leaves.</summary>
        [Fact]
        public void ALoginBeyondCapacityWaitsInTheQueueUntilAPlaceIsFree()
        {
            // Capacity 1 lets a single logged-in session fill the world server.
            using (GameRun run = new GameRun(true, null, s => s.Capacity = 1))
            using (TcpClient other = new TcpClient())
            {
                uint uid;
                lock (run.Server.Lock)
                {
                    Account a = run.Server.GetOrCreateAccount("other");
                    // Ticket 7 lets the raw client below log in as this account without the login
                    // server.
                    a.Ticket = 7;
                    uid = a.Uid;
                }
                other.Connect(run.Server.Settings.Host, run.Server.World.Port);
                other.GetStream().Write(new Packet(NetMessage.MSG_PLAYER_LOGIN).U32(uid).U32(7).ToBytes());
                // Reading the 4-byte reply waits until the server has taken the place before the
                // game tries.
                other.GetStream().ReadExactly(new byte[4]);
                run.WaitFor("ButtonLogin");
                run.Command("click ButtonLogin");
                run.WaitFor("Your place in the queue: 1");
                // Closing the raw link frees the place, so the queued game goes on to the create
                // screen.
                other.Close();
                string screen = run.WaitFor("ButtonCreate");
                Assert.DoesNotContain("queue", screen);
            }
        }

        /// <summary>The world server closing the link (the game's receive gives 0 bytes) takes the game back to the login
        /// screen with text 10108 at once, before a ping could fail.</summary>
        [Fact]
        public void TheServerClosingTheLinkReturnsToTheLoginScreenAtOnce()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                lock (run.Server.Lock) run.Server.World.Sessions.Single().Close();
                // The 1.5-second limit, well under the default 15, shows the return comes from the
                // closed link and not from a failed ping.
                Assert.Contains("ButtonLogin", run.WaitFor("Message: Lost connection to the server.", 1.5));
            }
        }

        /// <summary>Escape in the hall (text 10110) and OK return to the login screen; the account's next login goes
        /// straight to the hall.</summary>
        [Fact]
        public void EscapeInTheHallReturnsToLoginAndTheNextLoginGoesStraightToTheHall()
        {
            using (GameRun run = new GameRun())
            {
                run.EnterHall("Hero");
                run.Command("key Escape");
                run.WaitFor("Message: Return to the login screen?");
                run.Command("click ButtonOK");
                run.WaitFor("ButtonLogin");
                run.Command("click ButtonLogin");
                // The player made on the first login exists, so the second login skips the create
                // screen.
                Assert.DoesNotContain("ButtonCreate", run.WaitFor("SystemBar(Clone)/Name/Text: Hero"));
            }
        }
    }
}
