using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grammarian.Gameplay;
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

        /// <summary>The backend the game talks to (null: the default address, where no server runs).</summary>
        protected virtual string Server => null;

        /// <summary>Starts (or restarts) the game on the same data folder.</summary>
        protected void Start(bool editor = false)
        {
            Game = new Game(DataDir, editor) { Output = Log.Add };
            if (Server != null) Game.Server = Server;
            Game.Boot();
        }

        /// <summary>Runs command lines; returns what they printed.</summary>
        protected string Run(params string[] lines) => Game.Run(string.Join("\n", lines));

        protected string Screen() => Run("screen");

        protected static T Active<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        protected SavegameData SavedGame() => JsonUtility.FromJson<SavegameData>(File.ReadAllText(Path.Combine(DataDir, "savegame.json")));

        /// <summary>A save at the stage, with every reminder, tutorial and dialog (unless kept) already seen, then Continue (after booted, if given).</summary>
        protected void ContinueAt(string stage, Action<SavegameData> edit = null, bool keepDialogs = false, Action booted = null)
        {
            SavegameManager save = SavegameManager.Instance;
            save.CreateNewDataFromDefault();
            save.data.currentStage = stage;
            save.data.unlockedBrief = stage;
            for (int i = 0; i < save.data.tutorialData.Count; i++) save.data.tutorialData[i] = new SavegameData.TutorialData { tutorialType = save.data.tutorialData[i].tutorialType, isTriggered = true };
            save.data.reminderTriggers = new SavegameData.ReminderTriggers { upgradeApartment = true, buyFurniture = true, aboutStamina = true, aboutMood = true, lowStamina = true, lowMood = true, executeCombo = true, useHint = true, bruteAnswer = true };
            if (!keepDialogs)
                for (int i = 0; i < save.data.dialogData.Count; i++) save.data.dialogData[i] = new SavegameData.DialogData { boardName = save.data.dialogData[i].boardName, isTriggered = true };
            edit?.Invoke(save.data);
            save.Save();
            Start();
            booted?.Invoke();
            Run("click continueButton", "wait 2");
        }

        /// <summary>
        /// From an evening at the stage: close the unlock reveal, sleep, walk to work, wait for the day. The mood (5 unless
        /// edited) is set again after the walk, which costs some, so no break comes by chance.
        /// </summary>
        protected void ToOffice(string stage, Action<SavegameData> edit = null)
        {
            ContinueAt(stage, d => { d.mood = 5; edit?.Invoke(d); });
            float mood = SavegameManager.Instance.data.mood;
            for (int i = 0; i < 5 && Active<Grammarian.UI.UIUnlockInventory>() != null; i++) Run("click m_okButton", "wait 1.5");
            Run("click sleepButton", "click yesButton", "wait 5", "click workButton");
            for (int i = 0; i < 60 && Active<CanvasGameplay>() == null; i++) Run("wait 0.1");
            Active<PlayerManager>().mood = mood;
            Run("wait 5");
        }

        /// <summary>Sets one of GameplaySettings' private switches (demo, cheats, test mode) for this run.</summary>
        protected static void Setting(string field, object value) =>
            typeof(GameplaySettings).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(GameplaySettings.Instance, value);

        protected static void Slot(SavegameData d, Furniture.Category category, int level) =>
            d.furnitureData.slotData[d.furnitureData.slotData.FindIndex(s => s.category == category)] = new SavegameData.FurnitureSlotData { category = category, level = level };

        protected static string ActiveFurniture() => string.Join(",", Active<FurnitureManager>().GetComponentsInChildren<Furniture>().Select(f => f.name));

        public virtual void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataDir, true); } catch { }
        }
    }
}
