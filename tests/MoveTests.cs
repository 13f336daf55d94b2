/*
 * Tests the PlayerMovement script end to end. Each test feeds command lines to
 * Example.Program.Run, captures everything written to the console, and checks the printed lines or
 * the static World left behind. Run swaps Console.Out for a StringWriter and restores it even when
 * a command throws, so one failing test does not silence the output of the next. Every Run begins
 * with Game.NewGame, so each call starts from an empty world, and World.Peds read after a Run
 * holds that call's peds. The helpers below match text in order, pull the GoTo spots out of the
 * script's debug lines, and measure how far a ped stands from the player.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GTA;
using Xunit;

namespace PlayerMovement.Tests
{
    /// <summary>
    /// Each test drives Main through the example, as a person would with its commands. The world is
    /// static, so the tests of this one class run one after another.
    /// </summary>
    public class MoveTests
    {
        /// <summary>
        /// Commands are joined with newlines, so an argument built by Repeat, which already holds
        /// several lines, becomes several commands.
        /// </summary>
        static string Run(params string[] commands)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Example.Program.Run(new StringReader(string.Join("\n", commands)));
            }
            finally
            {
                // Restoring in finally keeps later tests writing to the real console even if a
                // command throws.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// For example, Repeat("key OemPeriod", 3) gives three lines, which Run turns into three
        /// key presses.
        /// </summary>
        static string Repeat(string command, int times)
        {
            return string.Join("\n", Enumerable.Repeat(command, times));
        }

        static float DistanceToPlayer(string name)
        {
            // Reads the world left by the last Run; a name that is not in it makes Find return
            // null and the call throw.
            return World.Peds.Find(ped => ped.Name == name).Position.DistanceTo(Game.LocalPlayer.Character.Position);
        }

        /// <summary>
        /// Each part is searched from the end of the previous match, so the parts must appear in
        /// this order without overlapping; for "ab" with parts "ab" then "b", the search for "b"
        /// starts at 2 and fails.
        /// </summary>
        static void AssertInOrder(string output, params string[] parts)
        {
            int at = 0;
            foreach (string part in parts)
            {
                at = output.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(at >= 0, "missing in order: " + part + "\n" + output);
                at += part.Length;
            }
        }

        /// <summary>The debug lines' GoTo positions of one ped type, in the order they were shown.</summary>
        static string[] DebugSpots(string output, string type)
        {
            // Group 1 is the parenthesised Vector3 text at the end of a debug line, as
            // Vector3.ToString prints it; the dot does not cross newlines, so each match stays
            // within one line.
            return Regex.Matches(output, "Type: " + type + @" GoToTime: \d+ Gto Pos: (\(.*\))")
                .Cast<Match>().Select(line => line.Groups[1].Value).ToArray();
        }

        [Fact]
        public void PartyDanceGathersFacingPedsAndLetsThemGoWhenItStops()
        {
            // Facing is checked by IsFacing: bob at (0, 8) with heading 180 looks at the origin,
            // as do ann at (6, 0) with 90, sam at (-10, 0) with 270, and cab; tom at (0, -8) with
            // 180 faces away, so tom must never play anything.
            string output = Run(
                "ped bob male 0 8 180 0", "ped ann female 6 0 90 0", "ped tom male 0 -8 180 0", "ped cab male 0 4 180 0 car",
                "key OemQuestion", "frames 60",
                "ped sam male -10 0 270 0", "key OemPeriod", "key OemQuestion", "frames 60", "stop", "frames 1", "show");
            // Exactly two parts means the closing line was printed once; parts[1] holds everything
            // after it, including the show output.
            string[] parts = output.Split(new[] { "text: I'll be here all week ladies and gentleman" }, StringSplitOptions.None);

            Assert.Equal(2, parts.Length);
            Assert.Matches("bob plays amb@watch_melee/cheer_on_fight_[a-e]", parts[0]);
            Assert.Matches("sam plays amb@watch_melee/cheer_on_fight_[a-e]", parts[0]);
            Assert.Matches("ann plays (amb@dance_(fem|male)idl_[a-d]/loop_[a-d]|missdwayne3/dance_loop_b)", parts[0]);
            Assert.Contains("cab's car honks 3000 ms", parts[0]);
            Assert.DoesNotContain("tom plays", output);
            Assert.DoesNotContain("give_obj", output);
            // Bob must end 2.5 from the player, within 0.01.
            Assert.InRange(DistanceToPlayer("bob"), 2.49f, 2.51f);
            Assert.Matches("bob at .* plays nothing", parts[1]);
            Assert.Matches("ann at .* plays nothing", parts[1]);
        }

        [Fact]
        public void PartyMemberThatVanishesLeavesTheOthersTheirOwnRowsAndDebugLines()
        {
            string output = Run("ped ann female 0 3 180 0", "ped bob male 0 15 180 0", "key OemQuestion", "frames 1", "gone ann", "frames 60");
            // Takes the first text block made of consecutive "Type:" lines, printed while ann
            // still existed.
            string firstDebugText = Regex.Match(output, "text: (Type: .*\n)+").Value;
            string[] bobSpots = DebugSpots(output, "CivMale");

            // Two Type lines show that both ann and bob were listed before ann was deleted.
            Assert.Equal(2, Regex.Matches(firstDebugText, "Type: ").Count);
            Assert.Single(DebugSpots(firstDebugText, "CivFemale"));
            Assert.True(bobSpots.Length > 1);
            // Bob's GoTo spot never changes after ann vanishes, so he keeps his own row.
            Assert.All(bobSpots, spot => Assert.Equal(bobSpots[0], spot));
            Assert.Matches("bob plays amb@watch_melee/cheer_on_fight_[a-e]", output);
            Assert.DoesNotMatch("bob plays (amb@dance|missdwayne3)", output);
        }

        [Fact]
        public void DanceForMoneyTakesEachTippersCashOnceAndClearsThePiles()
        {
            string output = Run(
                "ped bob male 0 6 180 40", Repeat("key OemPeriod", 15), "frames 60", "stop", "frames 1",
                Repeat("key OemPeriod", 15), "frames 60");

            AssertInOrder(output, "CJ_CASH_PILE_1 in bob's RightHand", "bob plays amb@beg_standing/give_obj",
                "player money: 40", "CJ_CASH_PILE_1 dropped by bob", "text: I'll be here all week", "CJ_CASH_PILE_1 deleted");
            // One hand-over in all, though the tip keys were pressed again in the second round, so
            // bob's cash is taken only once.
            Assert.Single(Regex.Matches(output, "in bob's RightHand"));
            Assert.True(DistanceToPlayer("bob") <= 2f);
        }

        [Fact]
        public void TipperWhoPaidOrVanishedLeavesTheNextTipperItsOwnRow()
        {
            string output = Run(
                "ped ann female 0 4 180 10", Repeat("key OemPeriod", 15),
                "ped bob male 0 19 180 20", Repeat("key OemPeriod", 15), "frames 100");
            string[] bobSpots = DebugSpots(output, "CivMale");

            // 10 is ann's money and 30 is 10 plus bob's 20, so each paid once and in turn.
            AssertInOrder(output, "player money: 10", "player money: 30");
            Assert.True(bobSpots.Length > 1);
            Assert.All(bobSpots, spot => Assert.Equal(bobSpots[0], spot));

            output = Run(
                "ped ann female 0 19.5 180 10", Repeat("key OemPeriod", 15),
                "ped bob male 0 19 180 20", Repeat("key OemPeriod", 15), "frames 1", "gone ann", "frames 60");
            bobSpots = DebugSpots(output, "CivMale");

            // Ann is deleted after one frame, and 20 is bob's money alone.
            Assert.Contains("player money: 20", output);
            Assert.True(bobSpots.Length > 1);
            Assert.All(bobSpots, spot => Assert.Equal(bobSpots[0], spot));
        }

        [Theory]
        [InlineData("OemQuotes", "happyAnimNames", "happyAnimSets")]
        [InlineData("OemSemicolon", "angryAnimNames", "angryAnimSets")]
        public void GesturePlaysANameOfItsMoodFromItsOwnSet(string key, string namesField, string setsField)
        {
            // The private static arrays are read by name, so renaming these fields in Gestures
            // breaks the test, as GetField then returns null.
            Type gestures = typeof(Main).Assembly.GetType("PlayerMovement.Gestures");
            string[] names = (string[])gestures.GetField(namesField, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string[] sets = (string[])gestures.GetField(setsField, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            MatchCollection plays = Regex.Matches(Run(Repeat("key " + key, 20)), "player plays (.+?)/(.+)");

            Assert.Equal(20, plays.Count);
            foreach (Match play in plays)
            {
                // Names and sets are parallel arrays: the row of the played name must hold the
                // played set.
                int row = Array.IndexOf(names, play.Groups[2].Value);
                Assert.True(row >= 0, play.Value);
                Assert.Equal(sets[row], play.Groups[1].Value);
            }
        }

        [Fact]
        public void DiveRollNeedsSpeedAndRollsLowWhenCrouched()
        {
            // Animation time shows 1.00 without any frames command, so the key press itself moved
            // the animation to its end; within a press, only Script.Wait and
            // SET_CHAR_ANIM_CURRENT_TIME move that time in the stubs.
            Assert.Contains("plays cover_dive/high_l_pistol 1.00", Run("player speed 5", "hold MoveForwardOnly", "key X", "show"));
            Assert.Contains("plays cover_dive/low_l_pistol 1.00", Run("player crouch", "player speed 5", "hold MoveForwardOnly", "key X", "show"));
            Assert.DoesNotContain("cover_dive", Run("player speed 3", "hold MoveForwardOnly", "key X", "show"));
        }

        [Fact]
        public void SlideIsHighWithARifleAndLowWithout()
        {
            Assert.Matches("plays cover_dive/high_[lr]_rifle 1.00", Run("player weapon Rifle_AK47", "player speed 5", "hold MoveForwardOnly", "key V", "show"));
            Assert.Matches("plays cover_dive/low_[lr]_rifle 1.00", Run("player speed 5", "hold MoveForwardOnly", "key V", "show"));
        }

        [Fact]
        public void CrawlFollowsTheHeldKeysAndGetsUp()
        {
            // The side slides are reached two ways: FirstPerson is held with MoveLeftOnly, and pad
            // control 6 with MoveRightOnly.
            string output = Run("key T", "hold MoveForwardOnly", "frames 1",
                "release MoveForwardOnly", "hold MoveBackwardOnly", "frames 3", "show", "frames 98", "show",
                "release MoveBackwardOnly", "hold FirstPerson", "hold MoveLeftOnly", "frames 1",
                "release MoveLeftOnly", "release FirstPerson", "hold 6", "hold MoveRightOnly", "frames 1",
                "release MoveRightOnly", "frames 1", "key OemQuestion", "key V", "key T", "frames 5");

            AssertInOrder(output, "player plays move_crouch/idle2crouchidle", "player plays misskbtruck/crawl_idle",
                "player plays misskbtruck/crawl_fwd_loop", "player at (0.00, -1.50, 0.00) heading 0 plays misskbtruck/crawl_fwd_loop 0.97",
                "plays misskbtruck/crawl_fwd_loop 0.9", "player plays misskbtruck/crawl_slide_left",
                "player plays misskbtruck/crawl_slide_right", "player plays misskbtruck/crawl_idle", "player plays get_up/get_up_fast");
            // Nothing may be played after getting up, even though five more frames run.
            Assert.EndsWith("player plays get_up/get_up_fast", output.TrimEnd());

            // Starting from a crouch skips idle2crouchidle, and leaving the crawl returns to
            // move_crouch/idle played to its end.
            string crouched = Run("player crouch", "key T", "key T", "show");
            Assert.DoesNotContain("idle2crouchidle", crouched);
            AssertInOrder(crouched, "player plays misskbtruck/crawl_idle", "plays move_crouch/idle 1.00");
        }

        [Fact]
        public void CrawlRollsReturnToCrawlIdle()
        {
            AssertInOrder(Run("player speed 5", "hold MoveForwardOnly", "key T", "key X", "key E"),
                "player plays misskbtruck/crawl_idle",
                "player plays misskbtruck/crawl_roll_right", "player plays misskbtruck/crawl_idle",
                "player plays misskbtruck/crawl_roll_left", "player plays misskbtruck/crawl_idle");
        }

        [Fact]
        public void SettingsFileMovesAMoveToAnotherKey()
        {
            // Script's constructor drops the assembly file's extension and then swaps the next one
            // for .ini, so both PlayerMovement.dll and PlayerMovement.net.dll read this file.
            string settings = Path.Combine(Path.GetDirectoryName(typeof(Main).Assembly.Location), "PlayerMovement.ini");
            File.WriteAllText(settings, "CRAWL=K\n");
            string output;
            try
            {
                output = Run("key T", "show", "key K");
            }
            finally
            {
                File.Delete(settings);
            }

            // The show line comes first because T, now moved to K, prints nothing.
            Assert.StartsWith("player at", output);
            Assert.Contains("player plays misskbtruck/crawl_idle", output);
        }

        [Theory]
        [InlineData("player car")]
        [InlineData("player swim")]
        [InlineData("player climb")]
        public void NoMoveStartsInACarSwimmingOrClimbing(string state)
        {
            // No animation may start from any of these states, whichever of the three move keys is
            // pressed.
            Assert.DoesNotContain("player plays", Run(state, "key OemQuotes", "key T", "key OemQuestion"));
        }
    }
}
