/*
 * Runs the settings panel. On enable it fetches the audio and graphic managers and fills every
 * control from current values. Volume sliders write to the audio manager as they move.
 * UpdateSaveGame commits audio, the resolution and window mode when allowed, and the text size.
 * Every disable, including one after saving, calls the audio manager's Load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Grammarian.UI {
    public class UISettings : MonoBehaviour {
        public TMP_Dropdown resolutionDropdown;
        public TMP_Dropdown graphicModeDropdown;
        public TMP_Dropdown textModeDropdown;
        public Slider masterSlider;
        public Slider musicSlider;
        public Slider sfxSlider;

        private const string M_FULLSCREENOPT = "Fullscreen";
        private const string M_WINDOWEDOPT = "Windowed";

        private AudioManager m_audioManager;
        private GraphicManager m_graphicManager;

        private void OnEnable() {
            m_audioManager = AudioManager.GetActiveObject();
            m_graphicManager = GraphicManager.GetActiveObject();

            RefreshUIs();
        }

        private void OnDisable() {
            Revert();
        }

        public void Show() {
            gameObject.SetActive(true);
        }

        public void Close() {
            gameObject.SetActive(false);
        }

        private void RefreshUIs() {
            RefreshGraphicUI();
            RefreshAudioUI();
            RefreshTextSizeUI();
        }

        private void RefreshGraphicUI() {
            // When resolution cannot change or there is no graphic manager, the parents of both
            // dropdowns are hidden.
            if (!GraphicManager.CanChangeResolution() || m_graphicManager == null) {
                resolutionDropdown.transform.parent.gameObject.SetActive(false);
                graphicModeDropdown.transform.parent.gameObject.SetActive(false);
            } else {
                resolutionDropdown.transform.parent.gameObject.SetActive(true);
                graphicModeDropdown.transform.parent.gameObject.SetActive(true);

                // Option order matches SupportedResolutions. UpdateSaveGame uses the dropdown
                // index directly, so option 2 means SupportedResolutions[2].
                List<string> resOptions = new List<string>();
                foreach (var res in m_graphicManager.SupportedResolutions) {
                    resOptions.Add(string.Format("{0}x{1}", res.width, res.height));
                }

                m_graphicManager.InitializeResolutions();

                resolutionDropdown.ClearOptions();
                resolutionDropdown.AddOptions(resOptions);
                resolutionDropdown.value = m_graphicManager.SelectedResolution;
                resolutionDropdown.RefreshShownValue();

                // FullScreenWindow selects the "Fullscreen" option and any other mode selects
                // "Windowed". FindIndex gives -1 when no option has that text.
                graphicModeDropdown.value = m_graphicManager.Mode == FullScreenMode.FullScreenWindow ? graphicModeDropdown.options.FindIndex(x => x.text == M_FULLSCREENOPT) : graphicModeDropdown.options.FindIndex(x => x.text == M_WINDOWEDOPT);
                graphicModeDropdown.RefreshShownValue();
            }
        }

        private void RefreshAudioUI() {
            if (m_audioManager == null) return;

            masterSlider.value = m_audioManager.MasterVolume;
            musicSlider.value = m_audioManager.MusicVolume;
            sfxSlider.value = m_audioManager.SFXVolume;
        }

        private void RefreshTextSizeUI() {
            // Settings are reloaded first. The dropdown option text must match the mode's enum
            // name, such as "Larger".
            TextSettings.Instance.Load();

            textModeDropdown.value = textModeDropdown.options.FindIndex(x => x.text == TextSettings.Instance.data.mode.ToString());
        }

        public void UpdateMasterVolume(float sliderValue) {
            if (m_audioManager != null)
                m_audioManager.MasterVolume = sliderValue;
        }

        public void UpdateMusicVolume(float sliderValue) {
            if (m_audioManager != null)
                m_audioManager.MusicVolume = sliderValue;
        }

        public void UpdateSFXVolume(float sliderValue) {
            if (m_audioManager != null)
                m_audioManager.SFXVolume = sliderValue;
        }

        /// <summary>
        /// Commits all three groups. Audio and text size are always saved, and resolution only when
        /// it can change.
        /// </summary>
        public void UpdateSaveGame() {
            m_audioManager?.Save();

            if (GraphicManager.CanChangeResolution()) {
                m_graphicManager?.ChangeResolution(m_graphicManager.SupportedResolutions[resolutionDropdown.value], graphicModeDropdown.options[graphicModeDropdown.value].text == M_FULLSCREENOPT ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
            }
			
			TextSettings.Instance.data.mode = GetTextMode(textModeDropdown.options[textModeDropdown.value].text);
			TextSettings.Instance.Save();
        }

        public void Revert() {
            // Called on every disable, so volume changes not saved through the audio manager are
            // replaced by what Load returns.
            m_audioManager?.Load();
        }

        /// <summary>
        /// Maps the three option names to modes. Any other text falls back to Normal.
        /// </summary>
        TextSettings.Mode GetTextMode(string optionTxt) {
            switch (optionTxt) {
                case "Normal":
                    return TextSettings.Mode.Normal;
                case "Larger":
                    return TextSettings.Mode.Larger;

                case "Gigantic":
                    return TextSettings.Mode.Gigantic;
            }

            return TextSettings.Mode.Normal;
        }
    }
}
