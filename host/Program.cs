using System;

namespace Host
{
    /// <summary>The start: boots the engine stand-in and runs the game's frames.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("Grammarian host: the start is not built yet.");
            return 0;
        }
    }
}
