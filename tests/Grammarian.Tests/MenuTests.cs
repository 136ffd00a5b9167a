/*
 * Checks the main menu from the first start. Continue is enabled only with a save, and a new game
 * writes the save before the intro and the apartment. Overwriting a save asks first, settings
 * apply, persist across a restart and revert on cancel, the quit prompt needs a yes, and credits
 * load over the menu. Each test acts through scripted clicks, waits and input actions, then reads
 * the screen text, live components and the saved game.
 */
using System.IO;
using System.Linq;
using Grammarian.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

namespace Grammarian.Tests
{
    /// <summary>
    /// Each test begins in the main menu scene, as the first assertions show.
    /// </summary>
    public class MenuTests : HostTest
    {
        [Fact]
        public void StartShowsMenuWithContinueOnlyWhenASaveExists()
        {
            string screen = Screen();
            Assert.StartsWith("scene MainMenu", screen);
            Assert.Contains("button CanvasMainMenu/uiMainMenu/continueButton (not interactable)", screen);
            Assert.Contains("text CanvasMainMenu/versionText: version 1.0", screen);
            Assert.True(Active<CanvasMainMenu>().bgmSource.isPlaying);
            Assert.NotNull(Active<CanvasPlayer>());

            SavegameManager.Instance.CreateNewDataFromDefault();
            Start();
            // Appending a newline lets the match require the button line to end there, with no
            // "(not interactable)" suffix.
            Assert.Contains("button CanvasMainMenu/uiMainMenu/continueButton\n", Screen() + "\n");
        }

        [Fact]
        public void NewGameWritesTheSaveThenPlaysTheIntroAndOpensTheApartment()
        {
            Run("click newGameButton", "click maleButton", "type maleNameField Budi", "click maleCreateButton");
            Assert.Contains("Do you want to play the tutorial?", Screen());
            Run("click noButton");
            // Polls in 0.1-second steps for up to 30 tries, about 3 seconds, until the intro scene
            // is loaded.
            for (int i = 0; i < 30 && !Screen().StartsWith("scene Intro"); i++) Run("wait 0.1");
            Assert.StartsWith("scene Intro", Screen());
            SavegameData save = SavedGame();
            Assert.Equal("Budi", save.playerName);
            Assert.Equal(Gender.Male, save.playerGender);
            Assert.Equal(SavegameManager.Instance.defaultData.money, save.money);
            // Declining the tutorial marks every tutorial entry as already triggered.
            Assert.All(save.tutorialData, t => Assert.True(t.isTriggered));

            // A second skip press while the button is up skips, late enough that the cutscene's own
            // time runs out during the skip's fade; the cutscene completes once.
            int completions = 0;
            Active<CanvasCutscene>().onCompleted.AddListener(() => completions++);
            Run("wait 4.5", "action Submit", "wait 0.3", "action Submit");
            Assert.DoesNotContain("skipButton", Screen());
            Run("wait 3");
            Assert.StartsWith("scene Apartment1", Screen());
            Assert.Equal(1, completions);
        }

        [Fact]
        public void NewGameOverASaveAsksFirstAndKeepsAnEmptyName()
        {
            SavegameManager.Instance.CreateNewDataFromDefault();
            Start();
            Run("click newGameButton");
            Assert.Contains("Your saved game will be replaced", Screen());
            Run("click yesButton", "click femaleButton", "click femaleCreateButton", "click yesButton");
            SavegameData save = SavedGame();
            // Leaving the name field untouched saves an empty string.
            Assert.Equal("", save.playerName);
            Assert.Equal(Gender.Female, save.playerGender);
            // Here the last yes accepts the tutorial, so every entry stays untriggered.
            Assert.All(save.tutorialData, t => Assert.False(t.isTriggered));
        }

        [Fact]
        public void ContinueOpensTheSavedApartment()
        {
            SavegameManager.Instance.CreateNewDataFromDefault();
            // Index 1 selects the second apartment, so Continue loads Apartment2.
            SavegameManager.Instance.data.apartmentIndex = 1;
            SavegameManager.Instance.Save();
            Start();
            Run("click continueButton", "wait 2");
            Assert.StartsWith("scene Apartment2", Screen());
        }

        [Fact]
        public void SettingsReachMixerScreenAndTextSizeAndSurviveARestart()
        {
            // Picks option 1 for graphics mode, 0 for resolution and 2 for text size, sets music
            // volume to 0.5 and saves.
            Run("click settingsButton", "click graphicModeDropdown", "pick 1", "click resolutionDropdown", "pick 0",
                "click textModeDropdown", "pick 2", "call UISettings.UpdateMusicVolume 0.5", "click saveButton", "wait 0.5");
            Active<AudioManager>().audioMixer.GetFloat(AudioManager.MUSIC_ID, out float db);
            Assert.Equal(-24.08f, db, 1);
            // Resolution option 0 yields 1280 by 720 windowed, applied at once.
            Assert.Equal((1280, 720, FullScreenMode.Windowed), (UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.Screen.fullScreenMode));

            // After the restart every saved setting comes back, and the untouched master volume
            // stays at 1.
            Start();
            Run("wait 0.5");
            Assert.Equal(0.5f, Active<AudioManager>().MusicVolume, 3);
            Assert.Equal(1f, Active<AudioManager>().MasterVolume, 3);
            Assert.Equal((1280, 720, FullScreenMode.Windowed), (UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.Screen.fullScreenMode));
            // Text mode option 2 is Gigantic, and the dropdown caption shows it again.
            Assert.Equal(TextSettings.Mode.Gigantic, TextSettings.Instance.data.mode);
            Run("click settingsButton");
            Assert.Contains("textModeDropdown/caption: Gigantic", Screen());
        }

        [Fact]
        public void ClosingSettingsWithoutSavingRevertsTheVolume()
        {
            Run("click settingsButton");
            Assert.Contains("textModeDropdown/caption: Normal", Screen());
            // Cancel here closes settings only: it keeps the old SFX volume instead of 0.1, writes
            // no audio settings file and opens no quit prompt.
            Run("call UISettings.UpdateSFXVolume 0.1", "action Cancel", "wait 0.2");
            Assert.Equal(1f, Active<AudioManager>().SFXVolume, 3);
            Assert.DoesNotContain("textModeDropdown", Screen());
            Assert.DoesNotContain("Quit the game?", Screen());
            Assert.False(File.Exists(Path.Combine(DataDir, "audiosettings.json")));
        }

        [Fact]
        public void QuitEndsTheGameOnlyAfterYes()
        {
            // On the bare menu, Cancel asks to quit instead.
            Run("action Cancel");
            Assert.Contains("Quit the game?", Screen());
            Run("click noButton");
            Assert.False(Game.Ended);
            Run("click quitButton", "click yesButton");
            Assert.True(Game.Ended);
        }

        [Fact]
        public void CreditsScrollOverTheMenuAndBackUnloadsThem()
        {
            // Credits load as a second scene over the menu, and back unloads them.
            Run("click creditsButton", "wait 2");
            Assert.StartsWith("scene MainMenu (+ Credits)", Screen());
            Run("click backButton", "wait 2");
            Assert.StartsWith("scene MainMenu\n", Screen());
            // Left alone for 25 seconds, the credits unload themselves, leaving one scene.
            Run("click creditsButton", "wait 25");
            Assert.Equal(1, SceneManager.sceneCount);
        }
    }
}
