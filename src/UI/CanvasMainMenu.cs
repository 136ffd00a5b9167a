/*
 * Drives the title screen. On start it loads the save, player data and text settings, hides the
 * in-game player HUD, shows the main menu, starts the menu music and checks for updated cloud
 * documents in the background. New game, continue and credits each go through a yes/no popup on
 * the player canvas, or through a CanvasFader fade whose fade-in callback does the actual scene
 * load. The mode field decides which of the two menu panels is visible. The cloud check polls it
 * and waits until the main menu shows with no dim overlay before it offers a download.
 */
using System.Collections;
using Grammarian.Brirelin;
using Grammarian.Document;
using Grammarian.Gameplay;
using Grammarian.InputSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Grammarian.UI
{
    public class CanvasMainMenu : MonoBehaviour
    {
        public enum Mode
        {
            MainMenu,
            NewGameMenu,
        }
        [Header("Sound")] 
        public AudioReferer newGameConfirmSound;

        public AudioSource bgmSource;
        /// <summary>
        /// Written by SetMode and polled by IE_CheckCloudDocument, which holds back its download
        /// offer until this is MainMenu.
        /// </summary>
        public Mode mode;
        public UIMainMenu uiMainMenu;
        public UINewGame uiNewGame;

        /// <summary>
        /// Shown while IE_DownloadDocuments runs and hidden again on each of its exit paths.
        /// </summary>
        public Transform uiDownload;
        
        public UIRatingWindow uiRating;

        /// <summary>
        /// Runs as a coroutine so the music can start after a 0.1 second wait.
        /// PlayerManager.LoadFromSavedata comes after SavegameManager.Load so it reads the data
        /// that was just loaded.
        /// </summary>
        private IEnumerator Start()
        {
            SavegameManager.Instance.Load();
            PersistentObject<PlayerManager>.GetActiveObject().LoadFromSavedata();
            TextSettings.Instance.Load();

            // The player canvas outlives this scene, so its gameplay buttons, card and watch are
            // hidden here. LoadSceneCallback turns the card and watch back on for any scene except
            // the intro.
            var canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
            canvasPlayer.bagButton.gameObject.SetActive(false);
            canvasPlayer.exitButton.gameObject.SetActive(false);
            canvasPlayer.doneButton.gameObject.SetActive(false);
            canvasPlayer.pauseButton.gameObject.SetActive(false);
            canvasPlayer.musicButton.gameObject.SetActive(false);
            canvasPlayer.shopButton.gameObject.SetActive(false);
            canvasPlayer.sleepButton.gameObject.SetActive(false);
            canvasPlayer.cardTransform.gameObject.SetActive(false);
            canvasPlayer.smartWatchUI.gameObject.SetActive(false);

            SetMode(Mode.MainMenu);

            yield return new WaitForSeconds(0.1f);
            
            bgmSource.Play();

            // Started as a separate coroutine so the rating window is shown without waiting for
            // the cloud check to finish.
            StartCoroutine(IE_CheckCloudDocument());

            uiRating.Show();
        }

        /// <summary>
        /// Shows one of the two panels and closes the other.
        /// </summary>
        public void SetMode(Mode mode)
        {
            this.mode = mode;

            switch (mode)
            {
                case Mode.MainMenu:
                    uiMainMenu.Show();
                    uiNewGame.Close();
                    break;
                case Mode.NewGameMenu:
                    uiMainMenu.Close();
                    uiNewGame.Show();
                    break;
            }
        }

        public void ToMainMenu()
        {
            SetMode(Mode.MainMenu);
        }

        public void ToNewGame()
        {
            // Load's return value is treated as "a savegame exists". In that case the new game
            // panel opens only if Yes is chosen in the popup, and No leaves the main menu in
            // place.
            var hasSavegame = SavegameManager.Instance.Load();
            if (hasSavegame)
            {
                var canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
                newGameConfirmSound?.Play();
                canvasPlayer.popupWindow.Show(PopupMessageAssets.Instance.newGame,
                    WindowPopup.ButtonType.YesNo,
                    ToNewGameCallBack);
            }
            else
            {
                SetMode(Mode.NewGameMenu);
            }
        }

        private void ToNewGameCallBack(WindowPopup.DialogResult result)
        {
            if (result == WindowPopup.DialogResult.Yes)
            {
                SetMode(Mode.NewGameMenu);
            }
        }

        /// <summary>
        /// Reloads the save so the current apartment comes from stored data, then fades into that
        /// apartment's scene.
        /// </summary>
        public void ContinueGame()
        {
            SavegameManager.Instance.Load();
            var sceneName = ApartmentSettings.Instance.GetCurrentApartmentData().sceneName;
            LoadScene(sceneName);
        }

        /// <summary>
        /// The answer is handled by PlayNewGameCallback.
        /// </summary>
        public void PlayNewGame()
        {
            var canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
            canvasPlayer.popupWindow.Show(PopupMessageAssets.Instance.skipTutorial,
                WindowPopup.ButtonType.YesNo,
                PlayNewGameCallback);
        }

        /// <summary>
        /// A No answer marks every tutorial entry as triggered and saves before the intro scene
        /// loads. Any other answer loads the intro with the tutorial data untouched.
        /// </summary>
        private void PlayNewGameCallback(WindowPopup.DialogResult dialogResult)
        {
            if (dialogResult == WindowPopup.DialogResult.No)
            {
                for (var i = 0; i < SavegameManager.Instance.data.tutorialData.Count; i++)
                {
                    // Each entry is read, changed and written back by index, so the change reaches
                    // the list even if entries are value types.
                    var data = SavegameManager.Instance.data.tutorialData[i];
                    data.isTriggered = true;
                    SavegameManager.Instance.data.tutorialData[i] = data;
                }

                SavegameManager.Instance.Save();
            }
                
            LoadScene(GameplaySettings.Instance.introScene);
        }

        /// <summary>
        /// Credits load additively once the fader has faded in, so the menu scene stays loaded
        /// beneath them. Unlike LoadScene, this leaves the menu music playing.
        /// </summary>
        public void ShowCredit()
        {
            var fadeInEvent = new CanvasFader.FaderEvent();
            fadeInEvent.AddListener(() =>
                SceneManager.LoadScene(GameplaySettings.Instance.creditsScene, LoadSceneMode.Additive));
            CanvasFader.Instance.Show(fadeInEvent, null);
        }

        /// <summary>
        /// Defers the load to the fader's fade-in callback and pauses the menu music at once.
        /// </summary>
        private void LoadScene(string sceneName)
        {
            var fadeInEvent = new CanvasFader.FaderEvent();
            fadeInEvent.AddListener(() => LoadSceneCallback(sceneName));
            CanvasFader.Instance.Show(fadeInEvent, null);

            bgmSource.Pause();
        }

        /// <summary>
        /// Runs when the fade-in completes. The card and watch HUD are enabled for every scene
        /// except the intro. Random music starts only outside the intro, and only when the
        /// PlayerManager object has a MusicManager.
        /// </summary>
        private void LoadSceneCallback(string sceneName)
        {
            var canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
            canvasPlayer.cardTransform.gameObject.SetActive(sceneName != GameplaySettings.Instance.introScene);
            canvasPlayer.smartWatchUI.gameObject.SetActive(sceneName != GameplaySettings.Instance.introScene);

            SceneManager.LoadScene(sceneName);

            var musicManager = PersistentObject<PlayerManager>.GetActiveObject().GetComponent<MusicManager>();
            if (musicManager != null && sceneName != GameplaySettings.Instance.introScene)
            {
                musicManager.PlayRandom();
            }
        }
        
        /// <summary>
        /// Polls once per end of frame until the API object exists, then refreshes document assets
        /// and waits for the login coroutine. After that it waits for the main menu with no active
        /// UIDim before it offers a download.
        /// </summary>
        private IEnumerator IE_CheckCloudDocument()
        {
            var wff = new WaitForEndOfFrame();

            // Wait until RuntimeBrirelinAPI is spawned
            var brirelinAPI = (RuntimeBrirelinAPI)null;
            while (brirelinAPI == null)
            {
                brirelinAPI = PersistentObject<RuntimeBrirelinAPI>.GetActiveObject();
                yield return wff;
            }

            brirelinAPI.UpdateDocumentAssets();

            // Login if not yet logged in
            yield return StartCoroutine(brirelinAPI.IE_Login());

            // Wait until main menu shows
            while (mode != Mode.MainMenu || (UIDim.ActiveObjects != null && UIDim.ActiveObjects.Count > 0))
            {
                yield return wff;
            }

            // The offer appears only if login succeeded and a different document version is
            // reported; otherwise the coroutine ends without showing anything.
            if (brirelinAPI.IsLoggedIn && brirelinAPI.HasDifferentVersion)
            {
                var canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
                canvasPlayer.popupWindow.Show(PopupMessageAssets.Instance.downloadAssets, WindowPopup.ButtonType.YesNo, DownloadOfferCallback);
            }
            yield return wff;
        }

        private void DownloadOfferCallback(WindowPopup.DialogResult dialogResult)
        {
            if(dialogResult == WindowPopup.DialogResult.Yes)
            {
                StartCoroutine(IE_DownloadDocuments());
            }
        }
        
        /// <summary>
        /// The download panel stays visible through a fixed 5 second wait before any network work.
        /// If the API is missing or login fails, the panel is hidden and the coroutine ends.
        /// Otherwise documents are downloaded, one frame passes, and document assets are refreshed
        /// before the panel closes.
        /// </summary>
        private IEnumerator IE_DownloadDocuments()
        {
            uiDownload.gameObject.SetActive(true);
            yield return new WaitForSeconds(5);

            var brirelinAPI = PersistentObject<RuntimeBrirelinAPI>.GetActiveObject();
            if (brirelinAPI == null)
            {
                uiDownload.gameObject.SetActive(false);
                yield return null;
                yield break;
            }
            yield return StartCoroutine(brirelinAPI.IE_Login());
            if (!brirelinAPI.IsLoggedIn)
            {
                uiDownload.gameObject.SetActive(false);
                yield break;
            }
            yield return StartCoroutine(brirelinAPI.IE_DownloadDocuments());
            yield return null;
            brirelinAPI.UpdateDocumentAssets();
            uiDownload.gameObject.SetActive(false);
        }
    }
}
