using System;
using System.IO;

namespace Host
{
    /// <summary>
    /// The start: dotnet run --project host -- [--data DIR] [--script FILE] [--editor] [--server URL]. Boots the
    /// game and reads commands (DESIGN.md "The start") from the script or standard input, one a line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = "userdata", script = null, server = null;
            bool editor = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": data = args[++i]; break;
                    case "--script": script = args[++i]; break;
                    case "--editor": editor = true; break;
                    case "--server": server = args[++i]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            var game = new Game(data, editor);
            if (server != null) game.Server = server.TrimEnd('/');
            game.Boot();
            TextReader input = script != null ? new StringReader(File.ReadAllText(script)) : Console.In;
            string line;
            while (!game.Ended && (line = input.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                string output = game.Execute(line);
                if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
            }
            return 0;
        }
    }
}
