/*
 * Runs the new-game screen. Both selection objects show while no gender is chosen. Picking a
 * gender hides them and shows only the matching name object. Back, by key or by call, clears a
 * chosen gender first and otherwise returns to the main menu, and does nothing while any dim is
 * active. Creating a character replaces the save with defaults, writes the gender and name, saves,
 * then reloads the player and its music tracks.
 */
using UnityEngine;
using TMPro;
using Grammarian.Gameplay;

namespace Grammarian.UI {
    public class UINewGame : MonoBehaviour {
        public KeyCode backKey;
        [Header("Components")]
        public Transform maleSelectionObj;
        public Transform maleNameObj;
        public Transform femaleSelectionObj;
        public Transform femaleNameObj;

        public Gender selectedGender;
        public string selectedName;

        public void Show() {
            gameObject.SetActive(true);
            // The gender is reset here but selectedName is kept from earlier.
            selectedGender = Gender.None;

            SetSelectionObject(Gender.None);
            SetNameObject(Gender.None);
        }

        public void Close() {
            gameObject.SetActive(false);
        }

        public void Back() {
            // Back is ignored while any dim overlay is active.
            if (UIDim.ActiveObjects != null && UIDim.ActiveObjects.Count > 0) return;

            if (selectedGender == Gender.None) {
                GetComponentInParent<CanvasMainMenu>().SetMode(CanvasMainMenu.Mode.MainMenu);
            } else {
                SelectCharacter(Gender.None);
            }
        }

        private void Update() {
            if (Input.GetKeyDown(backKey)) {
                Back();
            }
        }

        public void SelectMaleCharacter() {
            SelectCharacter(Gender.Male);
        }

        public void SelectFemaleCharacter() {
            SelectCharacter(Gender.Female);
        }

        private void SelectCharacter(Gender gender) {
            selectedGender = gender;
            SetSelectionObject(selectedGender);
            SetNameObject(selectedGender);
        }

        public void SetSelectionObject(Gender gender) {
            // Both selection objects share one condition: they are visible only while no gender is
            // chosen.
            maleSelectionObj.gameObject.SetActive(gender == Gender.None);
            femaleSelectionObj.gameObject.SetActive(gender == Gender.None);
        }

        public void SetNameObject(Gender gender) {
            maleNameObj.gameObject.SetActive(gender == Gender.Male);
            femaleNameObj.gameObject.SetActive(gender == Gender.Female);
        }

        public void UpdateName(string value) {
            selectedName = value;
        }

        /// <summary>
        /// Takes the name from the input field, then runs the parameterless overload.
        /// </summary>
        public void CreateNewCharacter(TMPro.TMP_InputField inputField) {
            selectedName = inputField.text;
            CreateNewCharacter();
        }

        public void CreateNewCharacter() {
            AnalyticsManager.NewGame(selectedGender);
            // Defaults are created before the gender and name are written, so they are not
            // overwritten. Save runs before the player reload.
            SavegameManager.Instance.CreateNewDataFromDefault();
            SavegameManager.Instance.data.playerGender = selectedGender;
            SavegameManager.Instance.data.playerName = selectedName;

            SavegameManager.Instance.Save();

            PlayerManager.GetActiveObject().LoadFromSavedata();
            PlayerManager.GetActiveObject().GetComponent<MusicManager>().UpdateTracks();
        }
    }
}
