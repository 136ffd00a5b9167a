/*
 * Debug panel that edits savegame values. Enabling it loads the savegame into the stage, money,
 * mood and stamina fields; Save validates those inputs, writes them into the data and saves. Each
 * action ends by calling Load again, so the fields, the main menu's continue button and the active
 * PlayerManager reflect the stored data. Other actions create or delete the savegame or mark all
 * dialogs and tutorials triggered, reporting each result to the UILog.
 */
using Grammarian.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI.Cheat
{
    public class UICheat : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField m_stageField;

        [SerializeField]
        private TMP_InputField m_moneyField;

        [SerializeField]
        private Slider m_moodSlider;

        [SerializeField]
        private Slider m_staminaSlider;

        [SerializeField]
        private UILog m_log;

        private void OnEnable()
        {
            Load();
        }

        public void Load()
        {
            // The fields refresh only on a successful load; on failure they keep their previous
            // text and the continue button is disabled.
            bool success = SavegameManager.Instance.Load();
            if (success)
            {
                m_stageField.text = SavegameManager.Instance.data.currentStage;
                m_moneyField.text = SavegameManager.Instance.data.money.ToString();
                m_moodSlider.value = SavegameManager.Instance.data.mood;
                m_staminaSlider.value = SavegameManager.Instance.data.stamina;
            }

            UIMainMenu mainMenu = GetComponentInParent<UIMainMenu>();
            if (mainMenu != null)
            {
                mainMenu.continueButton.interactable = success;
            }

            // Runs even when loading failed, so the player reloads from whatever data the manager
            // holds.
            ApplyChangeToPlayer();
        }

        public void Save()
        {
            // Starts from default data when nothing can be loaded, so the values below are written
            // onto a complete savegame.
            if (!SavegameManager.Instance.Load())
            {
                SavegameManager.Instance.CreateNewDataFromDefault();
            }

            string inputStage = GetInputStage();
            int inputMoney = GetInputMoney();
            float inputMood = GetInputMood();
            float inputStamina = GetInputStamina();

            SavegameManager.Instance.data.currentStage = inputStage;
            // The unlocked brief is set to the same stage as the current stage.
            SavegameManager.Instance.data.unlockedBrief = inputStage;
            SavegameManager.Instance.data.money = inputMoney;
            SavegameManager.Instance.data.mood = inputMood;
            SavegameManager.Instance.data.stamina = inputStamina;
            SavegameManager.Instance.Save();

            // Reloading after saving shows the sanitized values; for example, an unknown stage
            // string comes back as the first stage.
            Load();
            m_log.Log("++saved++");
        }

        public void CreateNewSavegame()
        {
            SavegameManager.Instance.CreateNewDataFromDefault();
            m_log.Log("++created a new data++");
            Load();
        }

        public void DeleteSavegame()
        {
            SavegameManager.Instance.DeleteSavegame();
            m_log.Log("++deleted existing data++");
            Load();
        }

        public void TriggerAllDialogs()
        {
            try
            {
                for (int i = 0; i < SavegameManager.Instance.data.dialogData.Count; i++)
                {
                    // Each entry is read out, changed and written back into the list.
                    var savedata = SavegameManager.Instance.data.dialogData[i];
                    savedata.isTriggered = true;
                    SavegameManager.Instance.data.dialogData[i] = savedata;
                }

                SavegameManager.Instance.Save();
                Load();

                m_log.Log("++all dialogs are triggered++");
            }
            catch (System.Exception ex)
            {
                m_log.Log(ex.ToString());
            }
        }

        public void TriggerAllTutorials()
        {
            try
            {
                for (int i = 0; i < SavegameManager.Instance.data.tutorialData.Count; i++)
                {
                    var savedata = SavegameManager.Instance.data.tutorialData[i];
                    savedata.isTriggered = true;
                    SavegameManager.Instance.data.tutorialData[i] = savedata;
                }

                SavegameManager.Instance.Save();
                Load();

                m_log.Log("++all tutorials are triggered++");
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning(ex.ToString());
                m_log.Log(ex.ToString());
            }
        }

        private string GetInputStage()
        {
            try
            {
                // An unknown stage falls back to the first stage in StageInfo; if the lookup
                // throws, a fixed stage string is used instead.
                int stageIndex = StageInfo.Instance.GetIndex(m_stageField.text);
                return stageIndex >= 0 ? m_stageField.text : StageInfo.Instance.data[0].stringID;
            }
            catch { }
            return "1.1";
        }

        private int GetInputMoney()
        {
            try
            {
                // Text that is not an integer, such as "12a", or a value that overflows int makes
                // Convert throw, and the fallback of 100 is used.
                return System.Convert.ToInt32(m_moneyField.text);
            }
            catch { }
            return 100;
        }

        private float GetInputStamina()
        {
            try
            {
                // Stamina is clamped to 0..100 and mood to 0..MoodSettings.MAX; for example, a
                // slider value of 120 is saved as 100 stamina.
                return Mathf.Clamp(m_staminaSlider.value, 0, 100);
            }
            catch { }
            return 0;
        }

        private float GetInputMood()
        {
            try
            {
                return Mathf.Clamp(m_moodSlider.value, 0, GameplaySettings.MoodSettings.MAX);
            }
            catch { }
            return 0;
        }

        private void ApplyChangeToPlayer()
        {
            PlayerManager playerManager = PersistentObject<PlayerManager>.GetActiveObject();
            if (playerManager != null)
            {
                playerManager.LoadFromSavedata();
            }
        }
    }
}
