// Stand-in for the game host that loads and runs scripts, so that the script runs without the
// game. Not part of the game's scripting API: the example and the tests drive the world with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    /// <summary>
    /// The host loop: the scripts it started, the world, the game clock, the input in use and the
    /// screen, where each line is stamped with the game time.
    /// </summary>
    public static class Host
    {
        public const int FrameMs = 33;
        /// <summary>The length of every clip.</summary>
        public const int ClipMs = 2000;

        public static readonly List<Script> Scripts = new List<Script>();
        public static readonly List<Entity> Entities = new List<Entity>();
        public static readonly List<string> Screen = new List<string>();
        public static readonly HashSet<string> Loaded = new HashSet<string>();
        public static readonly Random Random = new Random();
        public static TextWriter Out;
        public static Ped Player;
        public static int Time;
        public static bool Keyboard, HudHidden, FadedOut;
        public static string HelpText;
        internal static bool hudHiddenThisFrame;
        private static Control[] pressed = new Control[0];

        /// <summary>
        /// Starts a new world with the player at the origin, heading 0, and NativeUI's own script.
        /// </summary>
        public static void Reset()
        {
            Scripts.Clear();
            Entities.Clear();
            Screen.Clear();
            Loaded.Clear();
            Time = 0;
            Keyboard = true;
            HudHidden = FadedOut = false;
            HelpText = null;
            Player = AddPed(0, 0, true, true);
            new NativeUI.BigMessageThread();
        }

        public static Ped AddPed(float x, float y, bool human, bool alive)
        {
            Ped ped = new Ped(Entities.Count == 0 ? "player" : "ped " + Entities.OfType<Ped>().Count());
            ped.Position = new Vector3(x, y, 0);
            ped.IsHuman = human;
            ped.IsAlive = alive;
            Entities.Add(ped);
            return ped;
        }

        public static void Press(Keys key)
        {
            foreach (Script script in Scripts.ToArray())
            {
                script.RaiseKeyDown(new KeyEventArgs(key));
            }
        }

        /// <summary>Runs one frame in which the given controls are pressed.</summary>
        public static void Frame(params Control[] controls)
        {
            Advance(FrameMs);
            pressed = controls;
            hudHiddenThisFrame = false;
            foreach (Script script in Scripts.ToArray())
            {
                script.RaiseTick();
            }
            pressed = new Control[0];
            if (hudHiddenThisFrame != HudHidden)
            {
                HudHidden = hudHiddenThisFrame;
                Show(HudHidden ? "HUD and radar hidden" : "HUD and radar shown");
            }
        }

        internal static bool IsPressed(Control control)
        {
            return Array.IndexOf(pressed, control) >= 0;
        }

        /// <summary>Moves the clock and every clip that plays on by the given time.</summary>
        public static void Advance(int ms)
        {
            Time += ms;
            foreach (Entity entity in Entities)
            {
                Clip clip = entity.Clip;
                if (clip != null)
                {
                    clip.Time += ms * clip.Speed / ClipMs;
                    if (clip.Time >= 1.0)
                    {
                        clip.Time = clip.Loop ? clip.Time % 1.0 : 1.0;
                    }
                }
            }
        }

        public static void Show(string line)
        {
            line = "[" + Time + "] " + line;
            Screen.Add(line);
            if (Out != null)
            {
                Out.WriteLine(line);
            }
        }
    }

    /// <summary>A clip that an entity plays: how far it has run, from 0 to 1, and how fast.</summary>
    public class Clip
    {
        public string Dict, Name;
        public bool Loop;
        public double Time;
        public float Speed = 1.0f;
    }
}
