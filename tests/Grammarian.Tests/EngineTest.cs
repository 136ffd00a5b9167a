/*
 * Gives every test a reset engine pointed at its own temporary data folder and records each log
 * line as "type: text". On dispose it resets the engine again and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Grammarian.Tests
{
    /// <summary>A fresh engine on a fresh data folder for each test; log lines are kept.</summary>
    public abstract class EngineTest : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps the data folders of different tests apart.
        /// </summary>
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "grammarian-test-" + Guid.NewGuid().ToString("N"));
        protected readonly List<string> Log = new List<string>();

        protected EngineTest()
        {
            Engine.Reset();
            Application.isEditor = false;
            Application.persistentDataPath = DataDir;
            Debug.Sink = (type, text) => Log.Add(type + ": " + text);
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            // Errors while deleting are ignored, so cleanup cannot fail a test.
            try { Directory.Delete(DataDir, true); } catch { }
        }
    }
}
