/*
 * Runs an arm wrestling minigame as a state machine stored in scriptTaskStatus. OnKeyDown picks a
 * nearby ped as the opponent and moves the state from -1 to 0. OnTick then advances through the
 * stages each tick: stage the table and intro, idle, wait for the start input, freeze the sweep
 * animation at its midpoint, run the tapping contest, then tear down and return to -1. The
 * opponent, table, spectators, animSweepTime and opponentDifficulty are shared across ticks, so
 * each stage relies on values set by earlier stages.
 */
using System;
using System.Windows.Forms;

using GTA;
using GTA.Math;
using GTA.Native;
using NativeUI;

namespace ArmWrestling
{
    /*  *******************
        * Script Entrance *
        *******************  */

    public class Main : Script
    {
        /// <summary>
        /// Reads the start key from the ini and subscribes both handlers. Nothing else happens
        /// until the key is pressed, because OnTick matches no case while the status is -1.
        /// </summary>
        public Main()
        {
            //  Load ini settings.
            iniFile = ScriptSettings.Load("scripts\\ArmWrestling.ini");
            // GetValue returns Keys.J when the file or the entry is absent.
            startArmWrestlingKey = iniFile.GetValue("Keys", "StartArmWrestlingKey", Keys.J);

            Tick += OnTick;
            KeyDown += OnKeyDown;
        }

        /*  ************
            * Variables *
            ************  */

        private Ped opponent;
        /// <summary>
        /// Captured once at match start from a 50-unit radius. The same array is reused for
        /// cheering and for cleanup, so it must not be replaced between states 1 and 5.
        /// </summary>
        private Ped[] spectators;
        private Prop table;
        /// <summary>
        /// Normalized position in the sweep clip. It starts at 0.5, which is neutral; at 0.95 or
        /// more the player wins, and at 0.05 or less the opponent wins.
        /// </summary>
        private double animSweepTime;
        /// <summary>
        /// Amount the sweep is pulled back toward the opponent on every tick without a tap. It is
        /// drawn between 0.001 and 0.009 per challenge.
        /// </summary>
        private double opponentDifficulty;

        /// <summary>
        /// Game time in milliseconds after which state 0 may begin staging.
        /// </summary>
        private int scriptGameTimeWaiter;
        /// <summary>
        /// -1 means idle and 0 to 5 are match stages. Only OnKeyDown leaves -1, and only case 5
        /// returns to it.
        /// </summary>
        private int scriptTaskStatus = -1;

        private ScriptSettings iniFile;
        private Keys startArmWrestlingKey;

        /*  ***********
            * Methods *
            ***********  */

        private void OnTick(object sender, EventArgs e)
        {
            switch (scriptTaskStatus)
            {
                case 0: // Sequence: Start Arm Wrestling Match.
                    // The 2000 ms delay set in OnKeyDown gives both peds time to turn toward each
                    // other before the fade.
                    if (Game.GameTime > scriptGameTimeWaiter)
                    {
                        // The Wait outlasts the 500 ms fade, so the prop spawn and the teleports
                        // happen on a black screen.
                        Game.FadeScreenOut(500);
                        Wait(1000);

                        // Spawn the arm wrestling table in.
                        table = World.CreateProp("prop_arm_wrestle_01", new Vector3(Game.Player.Character.Position.X, Game.Player.Character.Position.Y, Game.Player.Character.Position.Z - 1.0f), false, false);
                        // The table is turned 90 degrees from the player's heading. For example, a
                        // player facing 180 gets a table at 90.
                        table.Heading = Game.Player.Character.Heading - 90.0f;

                        // Set collision between player & opponent to entity.
                        Game.Player.Character.SetEntityCollisionEntity(table, false);
                        // Collision with the table is turned off for both peds so they can stand
                        // in and against the prop without being pushed away.
                        opponent.SetEntityCollisionEntity(table, false);

                        // Move player to table position and turn towards entity.
                        Game.Player.Character.Position = table.Position + table.ForwardVector * -0.65f;
                        Game.Player.Character.Task.TurnTo(table);

                        // Move opponent to table position and turn towards entity.
                        opponent.Position = table.Position + table.ForwardVector * 0.35f;
                        // Along the table's forward axis, the opponent sits 0.35 units ahead and
                        // the player 0.65 units behind, which puts them 1.0 unit apart on opposite
                        // sides.
                        opponent.Task.TurnTo(table);

                        // This runs while the screen is still dark, so the TurnTo tasks can finish
                        // out of view.
                        Wait(2000);
                        Game.FadeScreenIn(2000);

                        // Make the player and opponent unarmed.
                        Function.Call(Hash.SET_CURRENT_PED_WEAPON, Game.Player.Character, Function.Call<int>(Hash.GET_HASH_KEY, "weapon_unarmed"), true);
                        Function.Call(Hash.SET_CURRENT_PED_WEAPON, opponent, Function.Call<int>(Hash.GET_HASH_KEY, "weapon_unarmed"), true);

                        // Move the player to the designed arm wrestling position.
                        Game.Player.Character.MoveVector(table.RightVector, -0.25f);

                        // Play arm wrestling intro animation sequence.
                        Game.Player.Character.TaskPlayAnim("mini@arm_wrestling", "aw_ig_intro_alt1_a", -1);
                        // TaskPlayAnim yields for up to 1000 ms while the dictionary loads. If the
                        // dictionary does not load in that time, it returns without playing the
                        // clip.
                        opponent.TaskPlayAnim("mini@arm_wrestling", "aw_ig_intro_alt1_b", -1);
                        Utils.DisplayHelpText("Welcome to Arm Wrestling.");

                        // Task all spectators to watch the match.
                        spectators = World.GetNearbyPeds(Game.Player.Character, 50.0f);
                        // Spectators are only turned toward the table here. Cheering starts later,
                        // in case 4.
                        for (int i = 0; i < spectators.Length; i++)
                        {
                            // Make sure the opponent is not included as a spectator.
                            if (spectators[i] != opponent)
                            {
                                spectators[i].Task.TurnTo(table);
                            }
                        }

                        scriptTaskStatus = 1;
                    }
                    break;

                case 1: // Wait for the intro animation sequence to end.
                    // 0.95 is near the end of the normalized intro clip. The check reads only the
                    // player's clip and assumes the opponent's clip finishes together with it.
                    if (Game.Player.Character.GetEntityAnimCurrentTime("mini@arm_wrestling", "aw_ig_intro_alt1_a") >= 0.95)
                    {
                        // Play idle animation.
                        Game.Player.Character.TaskPlayAnimLoop("mini@arm_wrestling", "nuetral_idle_a", -1);
                        // The loop variant keeps both peds idling until the sweep clip replaces
                        // it.
                        opponent.TaskPlayAnimLoop("mini@arm_wrestling", "nuetral_idle_b", -1);
                        scriptTaskStatus = 2;
                    }
                    break;

                case 2: // Wait for the player to press a key.
                    // The prompt and the accepted control follow Utils.GetControlInput: 1 selects
                    // Context, and any other result selects Sprint.
                    if (Utils.GetControlInput() == 1)
                    {
                        Utils.DisplayHelpText("Press ~INPUT_CONTEXT~ to begin the match.");
                    }
                    else
                    {
                        Utils.DisplayHelpText("Press ~INPUT_SPRINT~ to begin the match.");
                    }
                    // Each check pairs one control with one input value. Both checks move the
                    // state to 3 with the same sweep clips.
                    if (Game.IsControlJustPressed(0, GTA.Control.Context) && Utils.GetControlInput() == 1)
                    {
                        Game.Player.Character.TaskPlayAnim("mini@arm_wrestling", "sweep_a", -1);
                        opponent.TaskPlayAnim("mini@arm_wrestling", "sweep_b", -1);
                        scriptTaskStatus = 3;
                    }
                    if (Game.IsControlJustPressed(0, GTA.Control.Sprint) && Utils.GetControlInput() == 2)
                    {
                        Game.Player.Character.TaskPlayAnim("mini@arm_wrestling", "sweep_a", -1);
                        opponent.TaskPlayAnim("mini@arm_wrestling", "sweep_b", -1);
                        scriptTaskStatus = 3;
                    }
                    break;

                case 3: // Wait for the match intro animation to finish.
                    // The condition passes as soon as sweep_a reports a time at or above zero.
                    // Both clips are then moved to 0.5 and frozen at speed 0, so from here on only
                    // the script changes their position.
                    if (Game.Player.Character.GetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a") >= 0.0)
                    {
                        Game.Player.Character.SetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a", 0.5d);
                        opponent.SetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_b", 0.5d);
                        Game.Player.Character.SetEntityAnimSpeed("mini@arm_wrestling", "sweep_a", 0.0f);
                        opponent.SetEntityAnimSpeed("mini@arm_wrestling", "sweep_b", 0.0f);
                        // Keeps animSweepTime in step with the position just set.
                        animSweepTime = 0.5d;
                        scriptTaskStatus = 4;
                    }
                    break;

                case 4: // Run until either the player or opponent wins.
                    // Stop the player and opponent from Electrocuting & playing hard response animations from losing sweeps.
                    Function.Call((Hash)0xE1E65CA8AC9C00ED, Game.Player.Character, "electrocuted_1", "facials@gen_male@base");
                    Function.Call((Hash)0xE1E65CA8AC9C00ED, opponent, "electrocuted_1", "facials@gen_male@base");

                    if (Utils.GetControlInput() == 1)
                    {
                        Utils.DisplayHelpText("Pin your opponent's arm by quickly tapping ~INPUT_CONTEXT~.");
                    }
                    else
                    {
                        Utils.DisplayHelpText("Pin your opponent's arm by quickly tapping ~INPUT_SPRINT~.");
                    }

                    // Each tick either adds 0.015 for a fresh press or subtracts
                    // opponentDifficulty. Example with a difficulty of 0.005: one tap every n
                    // ticks nets 0.015 - (n-1)*0.005, so tapping on every third tick gains 0.005
                    // per three ticks, and tapping on every fourth tick or slower loses ground.
                    if (Utils.GetControlInput() == 1)
                    {
                        if (Game.IsControlJustPressed(0, GTA.Control.Context))
                        {
                            // The time is read from the player's clip and written to both peds,
                            // which keeps them in step. The loss check below reads the opponent's
                            // copy.
                            animSweepTime = Game.Player.Character.GetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a") + 0.015;
                            Game.Player.Character.SetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a", animSweepTime);
                            opponent.SetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_b", animSweepTime);
                        }
                        if (!Game.IsControlJustPressed(0, GTA.Control.Context))
                        {
                            animSweepTime = Game.Player.Character.GetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a") - opponentDifficulty;
                            Game.Player.Character.SetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a", animSweepTime);
                            opponent.SetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_b", animSweepTime);
                        }
                    }
                    else
                    {
                        // This is the same logic as the Context branch, but driven by Sprint.
                        if (Game.IsControlJustPressed(0, GTA.Control.Sprint))
                        {
                            animSweepTime = Game.Player.Character.GetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a") + 0.015;
                            Game.Player.Character.SetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a", animSweepTime);
                            opponent.SetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_b", animSweepTime);
                        }
                        if (!Game.IsControlJustPressed(0, GTA.Control.Sprint))
                        {
                            animSweepTime = Game.Player.Character.GetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a") - opponentDifficulty;
                            Game.Player.Character.SetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a", animSweepTime);
                            opponent.SetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_b", animSweepTime);
                        }
                    }

                    if (Game.Player.Character.GetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_a") >= 0.95) // Player wins
                    {
                        for (int i = 0; i < spectators.Length; i++)
                        {
                            // Make sure the opponent is not included as a spectator.
                            if (spectators[i] != opponent)
                            {
                                spectators[i].PlayAmbientSpeech("generic_Cheer");
                                spectators[i].StartScenario("WORLD_HUMAN_CHEERING", false);
                                spectators[i].Task.LookAt(Game.Player.Character);
                            }
                        }

                        // On a win the player plays win_a_ped_a. The loss branch swaps the clips,
                        // so case 5 can tell the outcome from which clip the player is running.
                        Game.Player.Character.TaskPlayAnim("mini@arm_wrestling", "win_a_ped_a", -1);
                        opponent.TaskPlayAnim("mini@arm_wrestling", "win_a_ped_b", -1);
                        opponent.PlayAmbientSpeech("GENERIC_CURSE_HIGH");
                        // The shard stays up for 6000 ms.
                        BigMessageThread.MessageInstance.ShowSimpleShard("Winner", "", 6000);
                        Audio.PlaySoundFrontend("LOSER", "HUD_AWARDS");

                        // Moving to 5 stops the sweep updates, so the winning clip is no longer
                        // overwritten.
                        scriptTaskStatus = 5;
                    }
                    else if (opponent.GetEntityAnimCurrentTime("mini@arm_wrestling", "sweep_b") <= 0.05) // Opponent wins
                    {
                        for (int i = 0; i < spectators.Length; i++)
                        {
                            // Make sure the opponent is not included as a spectator.
                            if (spectators[i] != opponent)
                            {
                                spectators[i].PlayAmbientSpeech("generic_Cheer");
                                spectators[i].StartScenario("WORLD_HUMAN_CHEERING", false);
                                spectators[i].Task.LookAt(opponent);
                            }
                        }

                        // The player takes the losing clip win_a_ped_b, which the second branch of
                        // case 5 waits on.
                        Game.Player.Character.TaskPlayAnim("mini@arm_wrestling", "win_a_ped_b", -1);
                        opponent.TaskPlayAnim("mini@arm_wrestling", "win_a_ped_a", -1);
                        Game.Player.Character.PlayAmbientSpeech("GENERIC_CURSE_HIGH");
                        BigMessageThread.MessageInstance.ShowSimpleShard("Loser", "", 6000);
                        Audio.PlaySoundFrontend("LOSER", "HUD_AWARDS");

                        scriptTaskStatus = 5;
                    }
                    break;

                case 5: // Wait for the win or lose animation to finish and end the sequence.
                    // The two teardown blocks are the same except that only this one, the player's
                    // win, makes the opponent flee. Each block fires once the clip passes 0.8.
                    if (Game.Player.Character.GetEntityAnimCurrentTime("mini@arm_wrestling", "win_a_ped_a") >= 0.8)
                    {
                        Game.FadeScreenOut(500);
                        Wait(1000);

                        // Returning to -1 lets a new key press start a match and stops the
                        // per-tick call at the bottom of OnTick.
                        scriptTaskStatus = -1;
                        table.Delete();

                        opponent.ResetPedMovementClipset();
                        // Releases the opponent after MarkAsMissionEntity in OnKeyDown, so the
                        // game may manage or remove it again.
                        opponent.MarkAsNoLongerNeeded();
                        Game.Player.Character.ResetPedMovementClipset();
                        Game.Player.Character.Task.ClearAll();
                        opponent.Task.ClearAll();

                        // Unlike the cheering loops, this loop does not skip the opponent, so its
                        // tasks may be cleared a second time.
                        for (int i = 0; i < spectators.Length; i++)
                        {
                            spectators[i].Task.ClearLookAt();
                            spectators[i].Task.ClearAll();
                        }

                        Wait(1000);
                        Game.FadeScreenIn(500);
                        // This is issued after the fade-in, so the flight is visible. It is the
                        // last step of the win path.
                        opponent.Task.FleeFrom(Game.Player.Character);
                    }
                    // Runs when the player plays the losing clip, and the opponent stays in place
                    // afterwards.
                    if (Game.Player.Character.GetEntityAnimCurrentTime("mini@arm_wrestling", "win_a_ped_b") >= 0.8)
                    {
                        Game.FadeScreenOut(500);
                        Wait(1000);

                        scriptTaskStatus = -1;
                        table.Delete();

                        opponent.ResetPedMovementClipset();
                        opponent.MarkAsNoLongerNeeded();
                        Game.Player.Character.ResetPedMovementClipset();
                        Game.Player.Character.Task.ClearAll();
                        opponent.Task.ClearAll();

                        for (int i = 0; i < spectators.Length; i++)
                        {
                            spectators[i].Task.ClearLookAt();
                            spectators[i].Task.ClearAll();
                        }

                        Wait(1000);
                        // This branch leaves the status at -1, so the same match cannot run its
                        // teardown again.
                        Game.FadeScreenIn(500);
                    }
                    break;
            }

            // Hide the HUD and radar while in a wrestling match.
            if (scriptTaskStatus >= 1)
            {
                // Issued every tick from status 1 through 5. State 0 sets status 1 in the tick it
                // finishes staging, so this applies from that same tick.
                Function.Call((Hash)0x719FF505F097FD20);
            }
        }

        // Method: Start Arm Wrestling Key Press Detection.
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Presses during a match are ignored because the status must be -1.
            if (e.KeyCode == startArmWrestlingKey && scriptTaskStatus == -1)
            {
                // Only a 3-unit radius is searched, and the first ped returned is used as the
                // opponent.
                Ped[] playerNearbyPeds = World.GetNearbyPeds(Game.Player.Character, 3.0f);

                // The length is checked first so that an empty result never indexes element 0.
                // Dead or non-human peds are skipped without checking other entries.
                if (playerNearbyPeds.Length > 0 && playerNearbyPeds[0].Exists() && playerNearbyPeds[0].IsHuman && playerNearbyPeds[0].IsAlive)
                {
                    opponent = playerNearbyPeds[0];

                    // Mark the opponent as a mission ped & clear idle tasks.
                    opponent.MarkAsMissionEntity();
                    // Clears the ped's current tasks so its own behavior does not override the
                    // turn and the challenge animations.
                    opponent.Task.ClearAll();

                    // Challenge the closest opponent.
                    opponent.SetPedMovementClipset("move_m@intimidation@1h");
                    // SetPedMovementClipset may have yielded for up to 1000 ms before this speech
                    // plays.
                    opponent.PlayAmbientSpeech("generic_insult_high");
                    opponent.Task.TurnTo(Game.Player.Character);
                    Game.Player.Character.SetPedMovementClipset("move_m@intimidation@1h");
                    Game.Player.Character.Task.TurnTo(opponent);

                    // Generate a random difficulty level.
                    opponentDifficulty = Utils.GetRandomDoubleInRange(0.001, 0.009);

                    // Until the match starts.
                    scriptGameTimeWaiter = Game.GameTime + 2000;
                    // Status 0 makes OnTick wait until the game clock passes the value set above,
                    // which is 2000 ms from now.
                    scriptTaskStatus = 0;
                }
            }
        }
    }
}
