// Stand-in for the game's scripting API (the GTA and GTA.Math namespaces of ScriptHookVDotNet,
// API version 2), so that the script runs without the game: only the members the script calls,
// working on the host's small world.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public abstract class Script
    {
        protected Script()
        {
            Host.Scripts.Add(this);
        }

        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;

        /// <summary>Lets the game run on by the given time without re-entering the script.</summary>
        public static void Wait(int ms)
        {
            // Only the clock and playing clips move here: no frame runs, so no script's Tick is
            // raised during the wait, whereas in the game other scripts keep running while one
            // waits.
            Host.Advance(ms);
        }

        public static void Yield()
        {
            Host.Advance(Host.FrameMs);
        }

        internal void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseKeyDown(KeyEventArgs e)
        {
            KeyDown?.Invoke(this, e);
        }
    }

    public class ScriptSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Reads an INI file; a missing file gives settings with no entries.</summary>
        public static ScriptSettings Load(string path)
        {
            ScriptSettings settings = new ScriptSettings();
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            if (File.Exists(path))
            {
                string section = "";
                foreach (string text in File.ReadAllLines(path))
                {
                    string line = text.Trim();
                    int equals = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                    }
                    else if (equals > 0 && !line.StartsWith(";"))
                    {
                        settings.values[section + "]" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                    }
                }
            }
            return settings;
        }

        public T GetValue<T>(string section, string name, T defaultValue)
        {
            string value;
            if (!values.TryGetValue(section + "]" + name, out value))
            {
                return defaultValue;
            }
            try
            {
                return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                return defaultValue;
            }
        }
    }

    public enum Control
    {
        Sprint,
        Context
    }

    public sealed class Player
    {
        public Ped Character
        {
            get { return Host.Player; }
        }
    }

    public static class Game
    {
        public static Player Player { get; } = new Player();

        public static int GameTime
        {
            get { return Host.Time; }
        }

        /// <summary>
        /// The flag flips at once and the duration is only printed, whereas in the game the screen
        /// fades over that many milliseconds.
        /// </summary>
        public static void FadeScreenOut(int duration)
        {
            Host.FadedOut = true;
            Host.Show("screen fades out (" + duration + " ms)");
        }

        public static void FadeScreenIn(int duration)
        {
            Host.FadedOut = false;
            Host.Show("screen fades in (" + duration + " ms)");
        }

        /// <summary>True only in the frame in which the control was pressed.</summary>
        public static bool IsControlJustPressed(int index, Control control)
        {
            // The index is ignored in this stub, whereas in the game it picks the control group
            // that is read.
            return Host.IsPressed(control);
        }
    }

    public static class World
    {
        /// <summary>
        /// dynamic and placeOnGround are ignored, so the prop stays exactly at position, whereas in
        /// the game placeOnGround moves it down onto the ground.
        /// </summary>
        public static Prop CreateProp(string model, Vector3 position, bool dynamic, bool placeOnGround)
        {
            Prop prop = new Prop(model);
            prop.Position = position;
            Host.Entities.Add(prop);
            Host.Show(model + " created at " + position);
            return prop;
        }

        /// <summary>The other existing peds within the radius of the ped, nearest first.</summary>
        public static Ped[] GetNearbyPeds(Ped ped, float radius)
        {
            return Host.Entities.OfType<Ped>().Where(other => other != ped && Distance(other, ped) <= radius).OrderBy(other => Distance(other, ped)).ToArray();
        }

        private static double Distance(Entity a, Entity b)
        {
            double x = a.Position.X - b.Position.X, y = a.Position.Y - b.Position.Y, z = a.Position.Z - b.Position.Z;
            return System.Math.Sqrt(x * x + y * y + z * z);
        }
    }

    public static class Audio
    {
        public static void PlaySoundFrontend(string soundFile, string soundSet)
        {
            Host.Show("sound " + soundFile + " from " + soundSet);
        }
    }

    public abstract class Entity
    {
        private float heading;

        protected Entity(string name)
        {
            Name = name;
        }

        public readonly string Name;
        public readonly List<Entity> NoCollisionWith = new List<Entity>();
        public bool IsMissionEntity;
        public Clip Clip;

        public Vector3 Position { get; set; }

        /// <summary>Degrees from north (+Y), turning toward west (-X).</summary>
        public float Heading
        {
            get { return heading; }
            set { heading = (value % 360.0f + 360.0f) % 360.0f; }
        }

        public Vector3 ForwardVector
        {
            get { return new Vector3(-Sin(heading), Cos(heading), 0.0f); }
        }

        public Vector3 RightVector
        {
            get { return new Vector3(Cos(heading), Sin(heading), 0.0f); }
        }

        public bool Exists()
        {
            return Host.Entities.Contains(this);
        }

        public void Delete()
        {
            Host.Entities.Remove(this);
            Host.Show(Name + " deleted");
        }

        public void MarkAsNoLongerNeeded()
        {
            IsMissionEntity = false;
        }

        public override string ToString()
        {
            return Name;
        }

        private static float Sin(float degrees)
        {
            return (float)System.Math.Sin(degrees * System.Math.PI / 180.0);
        }

        private static float Cos(float degrees)
        {
            return (float)System.Math.Cos(degrees * System.Math.PI / 180.0);
        }
    }

    public class Prop : Entity
    {
        internal Prop(string model) : base(model)
        {
        }
    }

    public class Ped : Entity
    {
        internal Ped(string name) : base(name)
        {
            Task = new Tasks(this);
        }

        public bool IsHuman { get; set; }
        public bool IsAlive { get; set; }
        public Tasks Task { get; }

        /// <summary>The task the ped was given last, null once its tasks are cleared.</summary>
        public string Doing;
        public string MovementClipset, Speech, Facial;
        public Entity LookingAt;
        public int Weapon;
    }

    public class Tasks
    {
        private readonly Ped ped;

        internal Tasks(Ped ped)
        {
            this.ped = ped;
        }

        public void TurnTo(Entity target)
        {
            // The heading is set at once, whereas in the game the ped turns toward the target over
            // the frames that follow.
            ped.Heading = (float)(System.Math.Atan2(ped.Position.X - target.Position.X, target.Position.Y - ped.Position.Y) * 180.0 / System.Math.PI);
            Give("turn to " + target);
        }

        public void LookAt(Entity target)
        {
            ped.LookingAt = target;
            Host.Show(ped + " looks at " + target);
        }

        public void ClearLookAt()
        {
            ped.LookingAt = null;
        }

        public void ClearAll()
        {
            ped.Clip = null;
            Give(null);
        }

        public void FleeFrom(Ped target)
        {
            Give("flee from " + target);
        }

        internal void Give(string task)
        {
            ped.Doing = task;
            Host.Show(ped + (task == null ? ": tasks cleared" : ": " + task));
        }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator +(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static Vector3 operator *(Vector3 vector, float scale)
        {
            return new Vector3(vector.X * scale, vector.Y * scale, vector.Z * scale);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", X, Y, Z);
        }
    }
}
