// Stand-in for the game client (Binaries/Win64/STFU.exe): it writes the command line it was
// started with to commandline.txt beside it, stays up a few seconds like a short game session,
// then exits.
using System;
using System.IO;
using System.Threading;

namespace Game
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            File.WriteAllText(Path.Combine(folder, "commandline.txt"), string.Join(" ", args));
            Thread.Sleep(3000);
        }
    }
}
