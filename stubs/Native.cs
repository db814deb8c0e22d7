// Stand-in for the game's natives (the GTA.Native namespace of ScriptHookVDotNet, API version 2),
// so that the script runs without the game: each native the script calls does its work on the
// host's small world.
using System;
using System.Linq;

namespace GTA.Native
{
    /// <summary>The natives the script calls by name; the others it calls by number.</summary>
    public enum Hash : ulong
    {
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME = 1,
        BEGIN_TEXT_COMMAND_DISPLAY_HELP,
        END_TEXT_COMMAND_DISPLAY_HELP,
        GET_ENTITY_ANIM_CURRENT_TIME,
        GET_HASH_KEY,
        HAS_ANIM_DICT_LOADED,
        REQUEST_ANIM_DICT,
        RESET_PED_MOVEMENT_CLIPSET,
        SET_CURRENT_PED_WEAPON,
        SET_ENTITY_ANIM_CURRENT_TIME,
        SET_ENTITY_ANIM_SPEED,
        SET_ENTITY_NO_COLLISION_ENTITY,
        SET_PED_MOVEMENT_CLIPSET,
        TASK_PLAY_ANIM,
        TASK_START_SCENARIO_IN_PLACE
    }

    public static class Function
    {
        private static string helpText;

        public static void Call(Hash hash, params object[] arguments)
        {
            Run(hash, arguments);
        }

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            return (T)Convert.ChangeType(Run(hash, arguments), typeof(T));
        }

        private static object Run(Hash hash, object[] a)
        {
            Entity entity = a.FirstOrDefault() as Entity;
            Ped ped = entity as Ped;
            switch (hash)
            {
                // The dictionary counts as loaded at once, so the loaded check is true right after
                // the request, whereas in the game it stays false until streaming finishes.
                case Hash.REQUEST_ANIM_DICT:
                case (Hash)0x6EA47DAE7FAD0EED: // Request a clip set.
                    Host.Loaded.Add((string)a[0]);
                    return null;
                case Hash.HAS_ANIM_DICT_LOADED:
                case (Hash)0xC4EA073D86FB29B0: // Whether a clip set has loaded.
                    return Host.Loaded.Contains((string)a[0]);
                // Only the dictionary, the clip name and bit 0 of the flags are read, and the clip
                // starts even if its dictionary was never requested; the game's task also uses the
                // blend speeds, the duration and the other flag bits.
                case Hash.TASK_PLAY_ANIM:
                    ped.Clip = new Clip { Dict = (string)a[1], Name = (string)a[2], Loop = ((int)a[6] & 1) != 0 };
                    Host.Show(ped + " plays " + a[1] + "/" + a[2] + (ped.Clip.Loop ? " looping" : ""));
                    return null;
                case Hash.GET_ENTITY_ANIM_CURRENT_TIME:
                    return PlayingClip(a) == null ? 0.0 : PlayingClip(a).Time;
                case Hash.SET_ENTITY_ANIM_CURRENT_TIME:
                    if (PlayingClip(a) != null)
                    {
                        PlayingClip(a).Time = Convert.ToDouble(a[3]);
                    }
                    return null;
                case Hash.SET_ENTITY_ANIM_SPEED:
                    if (PlayingClip(a) != null)
                    {
                        PlayingClip(a).Speed = Convert.ToSingle(a[3]);
                    }
                    return null;
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP:
                    helpText = "";
                    return null;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    helpText += a[0];
                    return null;
                case Hash.END_TEXT_COMMAND_DISPLAY_HELP:
                    if (helpText != Host.HelpText)
                    {
                        Host.HelpText = helpText;
                        Host.Show("help: " + helpText);
                    }
                    return null;
                case (Hash)0xA571D46727E2B718: // Whether keyboard and mouse are the input in use.
                    return Host.Keyboard;
                case (Hash)0x313CE5879CEB6FCD: // Random float in a range.
                    return (float)a[0] + (float)Host.Random.NextDouble() * ((float)a[1] - (float)a[0]);
                case Hash.GET_HASH_KEY:
                    uint key = 0;
                    foreach (char c in ((string)a[0]).ToLowerInvariant())
                    {
                        key += c;
                        key += key << 10;
                        key ^= key >> 6;
                    }
                    key += key << 3;
                    key ^= key >> 11;
                    key += key << 15;
                    return unchecked((int)key);
                case (Hash)0xAD738C3085FE7E11: // Hold as a mission entity.
                    entity.IsMissionEntity = true;
                    return null;
                case Hash.SET_PED_MOVEMENT_CLIPSET:
                    ped.MovementClipset = (string)a[1];
                    return null;
                case Hash.RESET_PED_MOVEMENT_CLIPSET:
                    ped.MovementClipset = null;
                    return null;
                case Hash.SET_ENTITY_NO_COLLISION_ENTITY: // True turns collision off.
                    entity.NoCollisionWith.Remove((Entity)a[1]);
                    if ((bool)a[2])
                    {
                        entity.NoCollisionWith.Add((Entity)a[1]);
                    }
                    return null;
                case Hash.TASK_START_SCENARIO_IN_PLACE:
                    ped.Task.Give("scenario " + a[1]);
                    return null;
                case Hash.SET_CURRENT_PED_WEAPON:
                    ped.Weapon = (int)a[1];
                    return null;
                case (Hash)0x8E04FEDD28D42462: // Ambient speech.
                    ped.Speech = (string)a[1];
                    Host.Show(ped + " says " + a[1]);
                    return null;
                case (Hash)0xB9EFD5C25018725A: // Audio flag; the stand-in plays speech either way.
                    return null;
                case (Hash)0xE1E65CA8AC9C00ED: // Facial clip.
                    ped.Facial = (string)a[1];
                    return null;
                case (Hash)0x719FF505F097FD20: // Hide HUD and radar this frame.
                    Host.hudHiddenThisFrame = true;
                    return null;
                // A native not listed here throws, where the game would run it.
                default:
                    throw new NotImplementedException("native " + hash);
            }
        }

        /// <summary>The clip the entity plays, where it is the one named.</summary>
        private static Clip PlayingClip(object[] a)
        {
            Clip clip = ((Entity)a[0]).Clip;
            return clip != null && clip.Dict == (string)a[1] && clip.Name == (string)a[2] ? clip : null;
        }
    }
}
