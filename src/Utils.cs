using System;
using GTA;
using GTA.Math;
using GTA.Native;

namespace ArmWrestling
{
    public static class Utils
    {
        /// <summary>
        /// Both true flags are passed so the entity is held as a mission entity.
        /// </summary>
        public static void MarkAsMissionEntity(this Entity entity)
        {
            Function.Call((Hash)0xAD738C3085FE7E11, entity, true, true);
        }

        // One generator for all calls, so calls made close together do not repeat a clock seed.
        private static readonly Random random = new Random();

        public static int GetRandomIntInRange(int min, int max)
        {
            // The max value is inclusive.
            return random.Next(min, max + 1);
        }

        public static double GetRandomDoubleInRange(double min, double max)
        {
            // Scales NextDouble from [0,1) into [min,max). For example, 0.5 gives 0.005 when the
            // range is 0.001 to 0.009.
            return random.NextDouble() * (max - min) + min;
        }

        public static float GetRandomFloatInRange(float min, float max)
        {
            return Function.Call<float>((Hash)0x313CE5879CEB6FCD, min, max);
        }

        /// <summary>
        /// Returns 1 when the native reports true for input group 2 and 2 otherwise. Callers treat
        /// 1 as keyboard and 2 as gamepad.
        /// </summary>
        public static int GetControlInput()
        {
            if (Function.Call<bool>((Hash)0xA571D46727E2B718, 2))
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }

        // Make a ped say something.
        public static void PlayAmbientSpeech(this Ped ped, string speechFile)
        {
            // The flag is raised only around the speech call and then lowered again so it does not
            // stay set.
            Function.Call((Hash)0xB9EFD5C25018725A, "IsDirectorModeActive", 1);
            Function.Call((Hash)0x8E04FEDD28D42462, ped, speechFile, "SPEECH_PARAMS_FORCE");
            Function.Call((Hash)0xB9EFD5C25018725A, "IsDirectorModeActive", 0);
        }

        // Display helptext in the top left corner.
        public static void DisplayHelpText(string text)
        {
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
            // Help text drawn this way lasts only briefly, which is why callers re-issue it every
            // frame.
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, 0, 1, -1);
        }
        
        public static void MoveVector(this Entity entity, Vector3 vector, float amount)
        {
            // Moves the entity by the given amount along the vector with no collision test. A
            // negative amount moves it the opposite way.
            entity.Position = entity.Position + vector * amount;
        }

        // Set entity collision between one entity and another entity.
        public static void SetEntityCollisionEntity(this Entity entity1, Entity entity2, bool toggle)
        {
            // Native reads opposite. Toggle to true will disable collision and vis versa.
            toggle = !toggle;

            // Callers pass true for collision on and false for collision off. The flag is inverted
            // above to suit the native.
            Function.Call(Hash.SET_ENTITY_NO_COLLISION_ENTITY, entity1, entity2, toggle);
        }

        public static void StartScenario(this Ped ped, string scenarioName, bool playEnterAnim)
        {
            Function.Call(Hash.TASK_START_SCENARIO_IN_PLACE, ped, scenarioName, 0, playEnterAnim);
        }

        // Play a movement clipset file to a ped.
        public static void SetPedMovementClipset(this Ped ped, string clipSet)
        {
            // Requests the clipset and waits for it to load. If it has not loaded after one second
            // the method returns without applying it.
            Function.Call((Hash)0x6EA47DAE7FAD0EED, clipSet);

            // Wait until the file is loaded.
            DateTime waitTimer = DateTime.Now + TimeSpan.FromMilliseconds(1000.0); // 1000ms from now
            while (!Function.Call<bool>((Hash)0xC4EA073D86FB29B0, clipSet))
            {

                Script.Yield();
                if (DateTime.Now >= waitTimer)
                {
                    return;
                }
            }

            // Set the loaded file before player exits loop.
            Function.Call(Hash.SET_PED_MOVEMENT_CLIPSET, ped, clipSet, 1048576000);
        }

        // Reset a ped's movement clipset.
        public static void ResetPedMovementClipset(this Ped ped)
        {
            Function.Call(Hash.RESET_PED_MOVEMENT_CLIPSET, ped, 1048576000);
        }

        // Play an animation to completion for one time then end.
        public static void TaskPlayAnim(this Ped ped, string animDict, string animFile, int duration)
        {
            // Gives up after one second if the dictionary has not loaded, so the ped plays nothing
            // and the stage checks polling its anim time can stall.
            Function.Call(Hash.REQUEST_ANIM_DICT, animDict);

            // Wait until the file is loaded.
            DateTime waitTimer = DateTime.Now + TimeSpan.FromMilliseconds(1000.0); // 1000ms from now
            while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, animDict))
            {
                Script.Yield();
                if (DateTime.Now >= waitTimer)
                {
                    return;
                }
            }

            // Play animation once.
            Function.Call(Hash.TASK_PLAY_ANIM, ped, animDict, animFile, 8.0f, -4.0f, duration, 8, 0.0f, false, false, false);
        }

        // Play an animation for ped but loop it.
        public static void TaskPlayAnimLoop(this Ped ped, string animDict, string animFile, int duration)
        {
            Function.Call(Hash.REQUEST_ANIM_DICT, animDict);

            // Wait until the file is loaded.
            DateTime waitTimer = DateTime.Now + TimeSpan.FromMilliseconds(1000.0); // 1000ms from now
            while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, animDict))
            {
                Script.Yield();
                if (DateTime.Now >= waitTimer)
                {
                    return;
                }
            }

            // Play animation in a loop.
            Function.Call(Hash.TASK_PLAY_ANIM, ped, animDict, animFile, 8.0f, -4.0f, duration, 9, 0.0f, false, false, false);
        }

        // Play an animation for the upper body only.
        public static void TaskPlayAnimUpperBody(this Ped ped, string animDict, string animFile, int duration, bool loop)
        {
            Function.Call(Hash.REQUEST_ANIM_DICT, animDict);

            // Wait until the file is loaded.
            DateTime waitTimer = DateTime.Now + TimeSpan.FromMilliseconds(1000.0); // 1000ms from now
            while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, animDict))
            {
                Script.Yield();
                if (DateTime.Now >= waitTimer)
                {
                    return;
                }
            }

            if (!loop)
            {
                // Play animation once.
                Function.Call(Hash.TASK_PLAY_ANIM, ped, animDict, animFile, 8.0f, -4.0f, duration, 48, 0.0f, false, false, false);
            }
            else if (loop == true)
            {
                // Play animation in a loop.
                Function.Call(Hash.TASK_PLAY_ANIM, ped, animDict, animFile, 8.0f, -4.0f, duration, 49, 0.0f, false, false, false);
            }
        }

        // Get current animation file timer.
        public static double GetEntityAnimCurrentTime(this Ped ped, string animDict, string animFile)
        {
            // Returns the clip progress from 0 to 1, which the state machine compares against its
            // thresholds.
            return Function.Call<double>(Hash.GET_ENTITY_ANIM_CURRENT_TIME, ped, animDict, animFile);
        }

        public static void SetEntityAnimCurrentTime(this Entity entity, string animDict, string animFile, double time)
        {
            Function.Call(Hash.SET_ENTITY_ANIM_CURRENT_TIME, entity, animDict, animFile, time);
        }

        // Set animation playback speed.
        public static void SetEntityAnimSpeed(this Entity entity, string animDict, string animFile, float speedMultiplier)
        {
            Function.Call(Hash.SET_ENTITY_ANIM_SPEED, entity, animDict, animFile, speedMultiplier);
        }
    }
}
