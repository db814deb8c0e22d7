// Does the game host's part on the stand-in in stubs/: makes the world and the script, then drives
// the host loop with the commands read from standard input, one a line.
using System;
using System.Globalization;
using Keys = System.Windows.Forms.Keys;
using GTA;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            Host.Out = Console.Out;
            // Reset empties the host's script list first, so Main, which adds itself to that list
            // in its base constructor, starts in a fresh world and stays reachable without a
            // variable.
            Host.Reset();
            new ArmWrestling.Main();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Repeated spaces give no empty words; a blank line gives no words at all, which
                // Run reports as an unknown command.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The filter catches numbers that do not parse, names not found in Keys or
                // Control, and missing words.
                try
                {
                    if (!Run(words))
                    {
                        Console.WriteLine("unknown command: " + line);
                    }
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("bad command: " + line);
                }
            }
        }

        private static bool Run(string[] words)
        {
            switch (words.Length == 0 ? "" : words[0])
            {
                // "ped 2 3 dead" gives a dead human and "ped 2 3 animal" a living non-human; no
                // fourth word, or any other word, gives a living human.
                case "ped": // ped X Y [dead|animal]
                    string kind = words.Length > 3 ? words[3] : "";
                    Host.AddPed(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), kind != "animal", kind != "dead");
                    return true;
                case "key": // key NAME
                    Host.Press((Keys)Enum.Parse(typeof(Keys), words[1], true));
                    return true;
                case "press": // press CONTROL [N]
                    Control control = (Control)Enum.Parse(typeof(Control), words[1], true);
                    // Runs N frames with the control held in each; with no count one frame runs,
                    // and a count of zero or less runs none.
                    for (int i = words.Length > 2 ? int.Parse(words[2]) : 1; i > 0; i--)
                    {
                        Host.Frame(control);
                    }
                    return true;
                case "frames": // frames N
                    for (int i = int.Parse(words[1]); i > 0; i--)
                    {
                        Host.Frame();
                    }
                    return true;
                case "gamepad":
                case "keyboard":
                    Host.Keyboard = words[0] == "keyboard";
                    return true;
                default:
                    return false;
            }
        }
    }
}
