using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;

namespace Grammarian.Tests
{
    /// <summary>Runs the game from the start (host/) on a fresh data folder, as a player would.</summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "grammarian-host-" + Guid.NewGuid().ToString("N"));
        protected readonly List<string> Log = new List<string>();
        protected Game Game;

        protected HostTest() => Start();

        /// <summary>Starts (or restarts) the game on the same data folder.</summary>
        protected void Start()
        {
            Game = new Game(DataDir) { Output = Log.Add };
            Game.Boot();
        }

        /// <summary>Runs command lines; returns what they printed.</summary>
        protected string Run(params string[] lines) => Game.Run(string.Join("\n", lines));

        protected string Screen() => Run("screen");

        protected static T Active<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        protected SavegameData SavedGame() => JsonUtility.FromJson<SavegameData>(File.ReadAllText(Path.Combine(DataDir, "savegame.json")));

        public void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataDir, true); } catch { }
        }
    }
}
