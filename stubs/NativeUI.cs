// Stand-in for NativeUI's big messages (shards), so that the script runs without the game: the
// shard is a line on the host's screen.
using GTA;

namespace NativeUI
{
    /// <summary>NativeUI's own script: the host starts it, and it makes the message handler.</summary>
    public class BigMessageThread : Script
    {
        public BigMessageThread()
        {
            MessageInstance = new BigMessageHandler();
        }

        public static BigMessageHandler MessageInstance { get; set; }
    }

    public class BigMessageHandler
    {
        public void ShowSimpleShard(string title, string subtitle, int time)
        {
            Host.Show("shard: " + title + (subtitle == "" ? "" : " - " + subtitle) + " (" + time + " ms)");
        }
    }
}
