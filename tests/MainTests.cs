using System;
using System.IO;
using System.Linq;
using ArmWrestling;
using GTA;
using GTA.Native;
using Xunit;
using Keys = System.Windows.Forms.Keys;

namespace ArmWrestling.Tests
{
    /// <summary>Drives Main through the stand-in's host loop, as the example does.</summary>
    public class MainTests
    {
        /// <summary>
        /// AddPed names these ped 1 and ped 2 by counting the peds already present, and expected
        /// task strings such as "turn to ped 1" quote those names.
        /// </summary>
        private readonly Ped opponent, spectator;

        public MainTests()
        {
            Host.Reset();
            opponent = Host.AddPed(1.5f, 0.0f, true, true);
            spectator = Host.AddPed(10.0f, 0.0f, true, true);
        }

        private static Ped Player
        {
            get { return Host.Player; }
        }

        private static Prop Table
        {
            // SingleOrDefault gives null while no prop exists and throws if there are two, so the
            // tests also check that only one table is made.
            get { return Host.Entities.OfType<Prop>().SingleOrDefault(); }
        }

        private static void Frames(int count, params GTA.Control[] controls)
        {
            for (int i = 0; i < count; i++)
            {
                Host.Frame(controls);
            }
        }

        private static bool Shown(string text)
        {
            return Host.Screen.Any(line => line.Contains(text));
        }

        private static void FramesUntilShown(string text, params GTA.Control[] controls)
        {
            // Stops after 500 frames (16.5 s of game time); if the text never appears it returns
            // quietly and the assertions that follow fail.
            for (int i = 0; i < 500 && !Shown(text); i++)
            {
                Host.Frame(controls);
            }
        }

        /// <summary>Plays on to the given stage: 0 challenge, 1 set-up, 2 idle, 4 sweep at 0.5.</summary>
        private static void PlayTo(int stage)
        {
            new Main();
            Host.Press(Keys.J);
            // 61 frames reach 2013 ms, the first frame at or past 2000 ms, which is where set-up
            // appears (60 frames reach only 1980). Stage 3 plays exactly like stage 2.
            Frames(stage >= 1 ? 61 : 0);
            // 59 frames, one more than the 58 after which IntroTurnsIntoLoopingIdle first sees the
            // idle clip.
            Frames(stage >= 2 ? 59 : 0);
            if (stage >= 4)
            {
                // The device's own control starts the sweep, and one plain frame after it leaves
                // the clip held at 0.5 with speed 0, as
                // OnlyTheControlOfTheDeviceInUseBeginsAndPushes checks.
                Frames(1, Host.Keyboard ? GTA.Control.Context : GTA.Control.Sprint);
                Frames(1);
            }
        }

        private static void AssertNear(float expected, float actual)
        {
            Assert.InRange(actual, expected - 0.001f, expected + 0.001f);
        }

        [Fact]
        public void StartKeyIsReadFromTheIniAndIsJWithoutIt()
        {
            // The path is relative to the working directory; the finally removes the file so that
            // later tests get the default key J.
            Directory.CreateDirectory("scripts");
            File.WriteAllText(Path.Combine("scripts", "ArmWrestling.ini"), "[Keys]\nStartArmWrestlingKey=K\n");
            try
            {
                new Main();
                Host.Press(Keys.J);
                Assert.Null(opponent.Speech);
                Host.Press(Keys.K);
                Assert.Equal("generic_insult_high", opponent.Speech);
            }
            finally
            {
                File.Delete(Path.Combine("scripts", "ArmWrestling.ini"));
            }
            // Reset drops the first Main from Host.Scripts and removes opponent from the world, so
            // a fresh ped is added, and it is again named ped 1.
            Host.Reset();
            Ped ped = Host.AddPed(1.5f, 0.0f, true, true);
            PlayTo(0);
            Assert.Equal("generic_insult_high", ped.Speech);
        }

        [Fact]
        public void StartKeyChallengesTheNearestPed()
        {
            PlayTo(0);
            Assert.True(opponent.IsMissionEntity);
            Assert.Equal("move_m@intimidation@1h", opponent.MovementClipset);
            Assert.Equal("move_m@intimidation@1h", Player.MovementClipset);
            Assert.Equal("turn to player", opponent.Doing);
            Assert.Equal("turn to ped 1", Player.Doing);
            // TurnTo gives atan2(0 - 1.5, 0 - 0) = -90 degrees, which Heading stores as 270.
            AssertNear(270.0f, Player.Heading);
            Assert.Null(spectator.Speech);
        }

        [Theory]
        [InlineData(3.5f, true, true)]
        [InlineData(1.0f, false, true)]
        [InlineData(1.0f, true, false)]
        public void StartKeyDoesNothingWithoutALivingHumanNearest(float distance, bool alive, bool human)
        {
            // Each case moves the nearest ped out of reach or makes it dead or non-human, while a
            // living human stands 0.5 further; that ped must not be picked in its place.
            opponent.Position = new GTA.Math.Vector3(distance, 0.0f, 0.0f);
            opponent.IsAlive = alive;
            opponent.IsHuman = human;
            Ped further = Host.AddPed(distance + 0.5f, 0.0f, true, true);
            PlayTo(1);
            Assert.Null(opponent.Speech);
            Assert.Null(further.Speech);
            Assert.Null(Table);
        }

        [Fact]
        public void StartKeyDoesNothingWhileAMatchRuns()
        {
            PlayTo(1);
            Host.Press(Keys.J);
            // Assert.Single counts the matching lines, so the second press must not add another
            // insult.
            Assert.Single(Host.Screen, line => line.Contains("says generic_insult_high"));
        }

        [Fact]
        public void SetUpPlacesTableAndPedsTwoSecondsLater()
        {
            PlayTo(0);
            float heading = Player.Heading;
            Frames(60);
            Assert.Null(Table);
            Frames(1);
            Assert.Equal("prop_arm_wrestle_01", Table.Name);
            // With the player at 270 the table heads 180, giving ForwardVector (0, -1, 0) and
            // RightVector (-1, 0, 0): opponent Y = table Y - 0.35, player Y = table Y + 0.65,
            // player X = table X + 0.25.
            AssertNear(heading - 90.0f, Table.Heading);
            Assert.Contains(Table, Player.NoCollisionWith);
            Assert.Contains(Table, opponent.NoCollisionWith);
            AssertNear(Table.Position.Y + Table.ForwardVector.Y * 0.35f, opponent.Position.Y);
            AssertNear(Table.Position.Y - Table.ForwardVector.Y * 0.65f, Player.Position.Y);
            AssertNear(Table.Position.X - Table.RightVector.X * 0.25f, Player.Position.X);
            Assert.Equal(Function.Call<int>(Hash.GET_HASH_KEY, "WEAPON_UNARMED"), opponent.Weapon);
            Assert.Equal("aw_ig_intro_alt1_a", Player.Clip.Name);
            Assert.Equal("aw_ig_intro_alt1_b", opponent.Clip.Name);
            Assert.Equal("Welcome to Arm Wrestling.", Host.HelpText);
            Assert.Equal("turn to prop_arm_wrestle_01", spectator.Doing);
            // Host.Frame recomputes HudHidden every frame, so true means the hide-HUD native ran
            // during the last tick.
            Assert.True(Host.HudHidden);
            Assert.False(Host.FadedOut);
        }

        [Fact]
        public void IntroTurnsIntoLoopingIdle()
        {
            PlayTo(1);
            // After 57 frames the intro still plays; the 58th frame switches both peds to the idle
            // clips.
            Frames(57);
            Assert.Equal("aw_ig_intro_alt1_a", Player.Clip.Name);
            Frames(1);
            Assert.Equal("nuetral_idle_a", Player.Clip.Name);
            Assert.Equal("nuetral_idle_b", opponent.Clip.Name);
            Assert.True(Player.Clip.Loop);
        }

        [Theory]
        [InlineData(true, GTA.Control.Context, GTA.Control.Sprint)]
        [InlineData(false, GTA.Control.Sprint, GTA.Control.Context)]
        public void OnlyTheControlOfTheDeviceInUseBeginsAndPushes(bool keyboard, GTA.Control own, GTA.Control other)
        {
            Host.Keyboard = keyboard;
            PlayTo(2);
            // The prompt names the device's own control, e.g. Context gives "Press ~INPUT_CONTEXT~
            // to begin the match."
            Assert.Equal("Press ~INPUT_" + own.ToString().ToUpper() + "~ to begin the match.", Host.HelpText);
            Frames(1, other);
            Assert.Equal("nuetral_idle_a", Player.Clip.Name);
            Frames(1, own);
            Assert.Equal("sweep_b", opponent.Clip.Name);
            Frames(1);
            // A speed of 0 stops Advance from moving the clip, so any later change in its time
            // comes from the script.
            Assert.Equal(0.5, Player.Clip.Time);
            Assert.Equal(0.0f, Player.Clip.Speed);
            Frames(1, other);
            // A frame with only the other device's control counts as no push, and the time slips
            // back below 0.5.
            Assert.InRange(Player.Clip.Time, 0.491, 0.499);
            double before = Player.Clip.Time;
            Frames(1, own);
            // The opponent's clip is compared with the player's earlier time, so the two clips are
            // expected to share one time; one press adds 0.015, checked to 6 decimal places.
            Assert.Equal(before + 0.015, opponent.Clip.Time, 6);
        }

        [Fact]
        public void TappingWinsAndTheOpponentFleesAtTheEnd()
        {
            PlayTo(4);
            // Context is the keyboard's control, and Reset leaves Keyboard true.
            FramesUntilShown("shard: Winner (6000 ms)", GTA.Control.Context);
            Assert.Equal("win_a_ped_a", Player.Clip.Name);
            Assert.True(Shown("sound LOSER from HUD_AWARDS"));
            Assert.Equal("win_a_ped_b", opponent.Clip.Name);
            Assert.Equal("GENERIC_CURSE_HIGH", opponent.Speech);
            Assert.Equal("scenario WORLD_HUMAN_CHEERING", spectator.Doing);
            Assert.Equal("generic_Cheer", spectator.Speech);
            Assert.Same(Player, spectator.LookingAt);
            Assert.Null(opponent.LookingAt);
            // The table survives 48 frames after the shard and is deleted in the 49th.
            Frames(48);
            Assert.NotNull(Table);
            Frames(1);
            Assert.Null(Table);
            Assert.False(opponent.IsMissionEntity);
            Assert.Null(opponent.MovementClipset);
            Assert.Null(Player.MovementClipset);
            Assert.Null(Player.Doing);
            Assert.Null(spectator.Doing);
            Assert.Null(spectator.LookingAt);
            Assert.Equal("flee from player", opponent.Doing);
            Assert.False(Host.HudHidden);
            // The opponent, still in reach, can be challenged again: its speech changes from the
            // curse to the insult.
            Host.Press(Keys.J);
            Assert.Equal("generic_insult_high", opponent.Speech);
        }

        [Fact]
        public void NotTappingLosesAndTheOpponentStays()
        {
            PlayTo(4);
            // With no control pressed the player never pushes.
            FramesUntilShown("shard: Loser (6000 ms)");
            Assert.Equal("win_a_ped_b", Player.Clip.Name);
            Assert.Equal("win_a_ped_a", opponent.Clip.Name);
            Assert.Equal("GENERIC_CURSE_HIGH", Player.Speech);
            Assert.Same(opponent, spectator.LookingAt);
            Frames(49);
            Assert.Null(Table);
            Assert.False(opponent.IsMissionEntity);
            Assert.Null(opponent.Doing);
        }

        [Fact]
        public void RandomIntIncludesItsMax()
        {
            bool sawMax = false;
            // If each call gave 1 with chance one half, missing it 40 times would have a chance of
            // about one in 10^12.
            for (int i = 0; i < 40 && !sawMax; i++)
            {
                sawMax = Utils.GetRandomIntInRange(0, 1) == 1;
            }
            Assert.True(sawMax);
            Assert.InRange(Utils.GetRandomFloatInRange(2.0f, 3.0f), 2.0f, 3.0f);
        }

        [Theory]
        [InlineData(false, 1.0)]
        [InlineData(true, 0.5)]
        public void UpperBodyClipPlaysOnceOrLoops(bool loop, double timeAfterOneAndAHalfLengths)
        {
            spectator.TaskPlayAnimUpperBody("mini@arm_wrestling", "sweep_a", -1, loop);
            // Wait advances 3000 ms with no frames, so the clip time becomes 3000 × 1 / 2000 =
            // 1.5: a clip played once is clamped to 1.0, and a looping clip wraps to 0.5.
            Script.Wait(Host.ClipMs * 3 / 2);
            Assert.Equal(timeAfterOneAndAHalfLengths, spectator.GetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a"), 6);
        }
    }
}
