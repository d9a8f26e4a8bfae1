using System;
using System.Linq;
using CS;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The battle's moves, shots, deaths and modes through typed pointer and key input against the stand-in
    /// battle server.</summary>
    [Collection("Engine")]
    public class BattleCombatTests
    {
        /// <summary>A player in a running battle of the mode (solo from the hall's battle button; others as the hall's
        /// float bar or the server's assignment give them).</summary>
        static GameRun Battle(string mode = null, Action<ServerSettings> configure = null)
        {
            GameRun run = new GameRun(configure: s =>
            {
                s.BattleQueueTime = 0.3f;
                s.BattleDuration = 120f;
                configure?.Invoke(s);
            });
            run.EnterHall("Hero");
            if (mode == null) run.Command("click ButtonBattle");
            else run.Call("CS.GUIEntityBattleBar", "RequestBattle", Enum.Parse(run.Type("CS.BattleMode"), mode));
            run.WaitFor("NameBoard(Clone)/Group/HealthBar/Health/HealthText");
            run.Frames(0.5);
            return run;
        }

        static ServerBattle Current(GameRun run) => run.Server.Battle.Battles.Values.Single();

        static T Locked<T>(GameRun run, Func<ServerBattle, T> read)
        {
            lock (run.Server.Lock) return read(Current(run));
        }

        static BattleUnit Hero(ServerBattle b) => b.Players[0].Unit;

        static bool Active(GameRun run, string name) =>
            run.Type("UnityEngine.GameObject").GetMethod("Find").Invoke(null, new object[] { name }) != null;

        /// <summary>A bot on the player's team, beside the player, once the client has taken it in.</summary>
        static BattleBot AddTeammate(GameRun run, uint kind, float distance)
        {
            BattleBot mate;
            lock (run.Server.Lock)
            {
                ServerBattle b = Current(run);
                mate = run.Server.Battle.AddBot(b, kind, Hero(b).Team, Hero(b).Position + new Vector3(distance, 0f, 0f));
            }
            run.Frames(0.5);
            return mate;
        }

        /// <summary>Damage from nowhere (MSG_UNIT_FALL), by the server's rules.</summary>
        static void Hurt(GameRun run, BattleUnit u, float damage)
        {
            lock (run.Server.Lock)
                run.Server.Battle.Damage(u, damage, null, before => new Packet(NetMessage.MSG_UNIT_FALL).U32(u.Id).F32(before).F32(damage));
        }

        /// <summary>The client's battle (the current stage's).</summary>
        static object ClientBattle(GameRun run)
        {
            object stage = run.Type("CS.StageManager").GetProperty("Instance").GetValue(null);
            stage = stage.GetType().GetMethod("GetCurrentStage").Invoke(stage, null);
            return stage.GetType().GetMethod("GetBattle").Invoke(stage, null);
        }

        /// <summary>Where the client has the unit or creature of the id (the battle's GetUnit or GetCreature).</summary>
        static Vector3 OnClient(GameRun run, string getter, uint id)
        {
            object battle = ClientBattle(run);
            object found = battle.GetType().GetMethod(getter, new[] { typeof(uint) }).Invoke(battle, new object[] { id });
            object p = found.GetType().GetMethod("GetPosition").Invoke(found, null);
            return new Vector3((float)p.GetType().GetField("x").GetValue(p), (float)p.GetType().GetField("y").GetValue(p), (float)p.GetType().GetField("z").GetValue(p));
        }

        /// <summary>Runs frames until the condition on the server's battle holds (15 s at most).</summary>
        static void Until(GameRun run, Func<ServerBattle, bool> condition, string what)
        {
            run.Until(() => condition(Current(run)), what);
        }

        [Fact]
        public void HoldingTheLeftHalfMovesTheUnitAndAutoMoveKeepsItGoing()
        {
            using (GameRun run = Battle())
            {
                Vector3 start = Locked(run, b => Hero(b).Position);
                run.Command("press 300 500 1");
                run.Until(() => run.ServerLog.Contains("<- MSG_MOVE_STOP x="), "the stop");
                Vector3 moved = Locked(run, b => Hero(b).Position);
                Assert.InRange(Vector3.Distance(start, moved), 4f, 12f);
                Assert.Contains("<- MSG_MOVE angle=", run.ServerLog);

                run.Command("click AutoMove(Clone)/Background/Button");
                Until(run, b => Vector3.Distance(moved, Hero(b).Position) > 4f, "the auto move");
                run.Command("click AutoMoveNotice(Clone)/Button");
                run.Until(() => run.ServerLog.Split("<- MSG_MOVE_STOP").Length > 2, "the auto move's stop");
                run.Frames(0.3);   // a status sent (UDP) before the stop may be taken after it; the next ones hold the stop's place
                Vector3 stopped = Locked(run, b => Hero(b).Position);
                run.Frames(0.5);
                Assert.Equal(stopped, Locked(run, b => Hero(b).Position));
            }
        }

        /// <summary>A tap on the right half faces the nearest enemy and fires; the server echoes the operate, hits the bot
        /// the gun points at and lowers its health, which the client shows; the right button's special action echoes; a
        /// bots' status list moves the bot past an id the client does not know.</summary>
        [Fact]
        public void ATapFiresAndTheServersHitLowersTheBotsHealth()
        {
            using (GameRun run = Battle())
            {
                run.Command("press 900 360");
                Until(run, b => b.Bots.Any(x => x.Unit.Health < x.Unit.MaxHealth), "a bot hit");
                Assert.Contains("-> MSG_OPERATE unit=", run.ServerLog);
                Assert.Contains("-> MSG_BULLET_HIT_UNIT shooter=", run.ServerLog);
                run.WaitFor("NameBoard(Clone)/EffectGroup/CombatText(Clone): " + GunDataManager.Instance.GetData(ServerBattle.LOADOUT_GUN).mDamage);
                run.Command("press 900 360 right");
                run.Until(() => run.ServerLog.Contains("-> MSG_SPECIAL_OPERATE unit="), "the special operate echoed");

                // A bots' status list that starts with an id the client does not know still moves the bot after it.
                BattleBot bot = Locked(run, b => b.Bots[0]);
                lock (run.Server.Lock)
                {
                    bot.Unit.Position += new Vector3(0f, 0f, 10f);
                    run.Server.Battle.Broadcast(Current(run), new Packet(NetMessage.MSG_BOTS_STATUS).U16(2)
                        .U32(Current(run).NewId()).Status(bot.Unit).I32(0).U32(bot.Id).Status(bot.Unit).I32(0));
                }
                run.Until(() => Vector3.Distance(OnClient(run, "GetUnit", bot.Unit.Id), bot.Unit.Position) < 0.5f, "the bot moved by the list");
            }
        }

        /// <summary>Shots take a bot's health to 0: it dies (no teammate stands), the kill counts for the shooter on both
        /// sides, and its name board goes.</summary>
        [Fact]
        public void ShotsKillABotAndTheKillCounts()
        {
            using (GameRun run = Battle())
            {
                BattleBot bot = null;
                for (int i = 0; i < 40 && Locked(run, b => !b.Bots.Any(x => x.Unit.Dead)); i++)
                {
                    run.Command("press 900 360");
                    run.Frames(0.4);
                }
                lock (run.Server.Lock) bot = Current(run).Bots.Single(x => x.Unit.Dead);
                Assert.Equal(0f, bot.Unit.Health);
                Assert.Equal(1u, Locked(run, b => b.Players[0].Score.mKills));
                Assert.Contains("-> MSG_UNIT_DIE unit=" + bot.Unit.Id, run.ServerLog);
                run.WaitFor("BattleScore(Clone)/TitleBG/Title: Kills\nBattleScore(Clone)/ScoreBG/Score: 1");
            }
        }

        /// <summary>A teammate brought to 0 is knocked down while the player stands, and the action tip names it; F held
        /// by it revives it after the revive time; letting go earlier cancels.</summary>
        [Fact]
        public void HoldingFByADownedTeammateRevivesIt()
        {
            using (GameRun run = Battle("BM_SURVIVAL_SQUAD", s => s.BattleBots = 0))
            {
                BattleBot mate = AddTeammate(run, 1, 1f);
                Hurt(run, mate.Unit, 500f);
                Assert.True(mate.Unit.Down);
                run.WaitFor("ActionTip(Clone)/Name/Text: Teammate down");
                run.Frames(0.5);
                run.Command("key F 1");
                Until(run, b => mate.Unit.Reviver == null && run.ServerLog.Contains("-> MSG_REVIVE_CANCEL"), "the revive cancelled");
                run.Frames(0.5);
                run.Command("key F " + (Defines.REVIVE_TIME + 0.5f));
                Until(run, b => !mate.Unit.Down, "the revive");
                Assert.Equal(mate.Unit.Data.mReviveHealth, mate.Unit.Health);
                Assert.Contains("-> MSG_REVIVE_END", run.ServerLog);
            }
        }

        [Fact]
        public void ReturnOpensTheBattleChatAndTheTeamSeesTheMessage()
        {
            using (GameRun run = Battle())
            {
                run.Command("key Return");
                run.Command("type BattleChat(Clone)/InputField hello there");
                run.WaitFor("BattleMessage(Clone)/Panel/Text: <color=#3DDA56FF>[Team] Hero: hello there</color>");
                Assert.Contains("-> MSG_BATTLE_CHAT DUID{1:1} channel=0 text=\"hello there\"", run.ServerLog);
            }
        }

        [Fact]
        public void MTogglesTheBigMap()
        {
            using (GameRun run = Battle())
            {
                bool shown = Active(run, "Bigmap(Clone)");
                run.Command("key M");
                Assert.Equal(!shown, Active(run, "Bigmap(Clone)"));
                run.Command("key M");
                Assert.Equal(shown, Active(run, "Bigmap(Clone)"));
            }
        }

        /// <summary>The settings open from the escape icon; a toggle is kept in PlayerPrefs; Quit leaves for the hall.</summary>
        [Fact]
        public void TheSettingsToggleAimAssistAndQuitToTheHall()
        {
            using (GameRun run = Battle())
            {
                run.Command("click EscapeBattle(Clone)/escbattle");
                run.Command("click BattleSetting(Clone)/BG/AimAssist/Off");
                Assert.Equal(0, (int)run.Type("UnityEngine.PlayerPrefs").GetMethod("GetInt", new[] { typeof(string), typeof(int) }).Invoke(null, new object[] { "AimAssist", -1 }));
                Assert.False((bool)run.Type("CS.GUIEntityBattleSetting").GetProperty("AimAssist").GetValue(null));
                run.Command("click BattleSetting(Clone)/BG/QuitGame");
                run.WaitFor("BattleBar(Clone)/ButtonBattle");
            }
        }

        /// <summary>The safe zone: a unit outside it loses the phase's poison damage every second, on the server and on
        /// the client.</summary>
        [Fact]
        public void OutsideTheSafeZoneUnitsLoseHealth()
        {
            using (GameRun run = Battle(configure: s => s.BattleBots = 0))
            {
                Until(run, b => b.ZonePhase > 0, "the zone");
                lock (run.Server.Lock)
                {
                    ServerBattle b = Current(run);
                    b.ZoneFrom = new BattleSurvival.SafeZone { mCenter = Hero(b).Position + new Vector3(50f, 0f, 0f), mRadius = 10f };
                }
                Until(run, b => Hero(b).Health <= Hero(b).MaxHealth - 2f, "poison");
                Assert.Contains("-> MSG_UNITS_POISION damage=1 n=1 unit=", run.ServerLog);
                run.WaitFor("HealthText: 9");
            }
        }

        /// <summary>A dead player spectates: the postmortem's spectate button, then a tap moves the view to a living
        /// teammate, which the server confirms.</summary>
        [Fact]
        public void ADeadPlayerSpectatesALivingTeammate()
        {
            using (GameRun run = Battle("BM_SURVIVAL_SQUAD", s => s.BattleBots = 0))
            {
                BattleBot mate = AddTeammate(run, 2, 5f);
                BattleUnit hero = Locked(run, Hero);
                Hurt(run, hero, 500f);
                Hurt(run, hero, 500f);
                Assert.True(hero.Dead);
                run.WaitFor("Postmortem(Clone)");
                run.Command("click ButtonSpectate");
                run.Command("press 900 360");
                run.Until(() => run.ServerLog.Contains("-> MSG_SPECTATE DUID{1:1} unit=" + mate.Unit.Id), "the spectate confirmed");
                Assert.Contains("<- MSG_SPECTATE unit=" + mate.Unit.Id, run.ServerLog);
            }
        }

        /// <summary>Deathmatch by the server's assignment: a death scores for the other team and the unit respawns with
        /// full health after the respawn time.</summary>
        [Fact]
        public void InDeathmatchTheDeadRespawnAndTheOtherTeamScores()
        {
            using (GameRun run = Battle(null, s => s.BattleMode = BattleMode.BM_DEATHMATCH))
            {
                run.WaitFor("BattleDeathmatch(Clone)");
                ushort other;
                lock (run.Server.Lock)
                {
                    ServerBattle b = Current(run);
                    b.RespawnTime = 1f;
                    other = b.Bots[0].Unit.Team;
                    run.Server.Battle.Kill(Hero(b));
                    Assert.Equal(1u, b.TeamScore[other]);
                }
                run.WaitFor("Respawn(Clone)");
                Until(run, b => !Hero(b).Dead, "the respawn");
                Assert.Contains("-> MSG_UNIT_RESPAWN unit=", run.ServerLog);
                run.WaitFor(s => !s.Contains("Respawn(Clone)"), "the respawn window gone");
            }
        }

        /// <summary>Zombie from the hall: a wave is announced, its creatures come for the player; a tap shoots the nearest
        /// creature and the server lowers its health; the creatures' status list moves one past a creature that expired.</summary>
        [Fact]
        public void ZombieWavesBringCreaturesThatTheGunHurts()
        {
            using (GameRun run = Battle("BM_ZOMBIE", s => s.BattleDuration = 20f))
            {
                Until(run, b => b.Creatures.Count == 2, "the first wave");
                Assert.Contains("-> MSG_ZOMBIE_WAVE_COUNTDOWN wave=0", run.ServerLog);
                run.Frames(0.5);   // the client takes in the creatures the server made before it aims at them
                run.Command("press 900 360");
                Until(run, b => b.Creatures.Any(c => c.Health < c.Data.mMaxHealth), "a creature hit");
                Assert.Contains("-> MSG_BULLET_HIT_CREATURE shooter=", run.ServerLog);

                // The client lets the first creature expire while the server still lists it: the next one still moves.
                BattleCreature gone = Locked(run, b => b.Creatures[0]), moved = Locked(run, b => b.Creatures[1]);
                lock (run.Server.Lock)
                {
                    run.Server.Battle.Broadcast(Current(run), new Packet(NetMessage.MSG_CREATURE_EXPIRE).U32(gone.Id));
                    moved.Position += new Vector3(0f, 0f, 40f);
                }
                // Positions go out once a second; the creature walks the 40 back in some 16 s.
                run.Until(() => Vector3.Distance(OnClient(run, "GetCreature", moved.Id), moved.Position) < 5f, "the creature moved by the list", 6);
            }
        }

        /// <summary>The tutorial by the server's assignment: the welcome panel; from the loot's end the client's steps get
        /// the zone that shrinks onto the safe spot, then an enemy, and after it falls the battle ends.</summary>
        [Fact]
        public void TheTutorialStepsBringTheZoneTheEnemyAndTheEnd()
        {
            using (GameRun run = Battle(null, s => s.BattleMode = BattleMode.BM_TUTORIAL))
            {
                run.WaitFor("BattleTutorial(Clone)/Panel0/Click/Text");
                run.Command("click BattleTutorial(Clone)/Panel0/Click");
                run.WaitFor("BattleTutorial(Clone)/Panel1/Background/Text: Walk to the door.");
                // The door and loot steps need the tutorial map's doorway, which the empty scene lacks.
                object battle = ClientBattle(run);
                battle.GetType().GetMethod("SetStep").Invoke(battle, new[] { Enum.Parse(run.Type("CS.BattleTutorial+Step"), "STEP_LOOT_END") });
                run.WaitFor("BattleTutorial(Clone)/Panel6/Click/Text");
                run.Command("click BattleTutorial(Clone)/Panel6/Click");
                Until(run, b => b.ZoneShrinking, "the zone shrinking");
                Until(run, b => Hero(b).Health < Hero(b).MaxHealth, "the poison");
                lock (run.Server.Lock)
                {
                    // To the safe spot: the server's correction of the client's position.
                    ServerBattle b = Current(run);
                    Hero(b).Position = BattleTutorial.SafePosition;
                    run.Server.Battle.Broadcast(b, new Packet(NetMessage.MSG_UNIT_CHEAT_FIX).U32(Hero(b).Id).Status(Hero(b)));
                }
                run.WaitFor("BattleTutorial(Clone)/Panel8/Click/Text");
                run.Command("click BattleTutorial(Clone)/Panel8/Click");
                Until(run, b => b.TutorialEnemy != null, "the enemy");
                for (int i = 0; i < 30 && !Locked(run, b => b.TutorialEnemy.Unit.Dead); i++)
                {
                    run.Command("press 900 360");
                    run.Frames(0.4);
                }
                run.WaitFor("BattleTutorial(Clone)/Panel10/Click/Text");
                run.Command("click BattleTutorial(Clone)/Panel10/Click");
                run.WaitFor("BattleResult(Clone)/Score: Rank 1");
                lock (run.Server.Lock) Assert.True(run.Server.FindPlayer("Hero").Info.mTutored);
                Assert.Contains("<- MSG_TUTORIAL_STEP step=10", run.ServerLog);
            }
        }
    }
}
