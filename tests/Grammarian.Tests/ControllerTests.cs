/*
 * Plays an office day with a controller plugged in. The test checks the Xbox glyph font, stepping
 * between words and submitting, the mouse taking over again, steering the virtual pointer onto a
 * world object, an inventory shortcut, and choosing from a CT list, then unplugs. PointTo turns a
 * screen target into one timed stick tilt.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using Grammarian.Gameplay;
using Grammarian.InputSystem;
using Grammarian.UI;
using UnityEngine;
using Xunit;

namespace Grammarian.Tests
{
    public class ControllerTests : HostTest
    {
        /// <summary>Tilts the stick so the virtual pointer travels to the screen point (it moves at 1000 px/s times its speed).</summary>
        void PointTo(Vector2 screen)
        {
            Vector2 d = screen - GrammarianInputManager.MouseState.screenPosition;
            // The speed is 1000 times the screen's larger side over 1024, never less than 1000. On
            // a 2048-wide screen it is 2000 px/s, so a 500 px move needs a 0.25 s tilt.
            float speed = 1000f * Mathf.Max(1f, Mathf.Max(UnityEngine.Screen.width, UnityEngine.Screen.height) / 1024f);
            Run(string.Format(CultureInfo.InvariantCulture, "stick {0} {1} {2}", d.x / d.magnitude, d.y / d.magnitude, d.magnitude / speed));
        }

        [Fact]
        public void AControllerDrivesThePointerWordsShortcutsAndWorldObjectsUntilTheMouseIsBack()
        {
            ToOffice("1.1");
            var gameplay = Active<CanvasGameplay>();
            var input = Active<GrammarianInputManager>();
            Run("plug Xbox Controller");
            // The glyph settings are read from a private field by reflection, so renaming
            // m_fontSettings breaks this line.
            var glyphs = (Plawius.ControllerIcons)typeof(GrammarianInputManager).GetField("m_fontSettings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(input);
            Assert.Equal("Xbox glyphs", glyphs.GetActiveFont().name);

            var doc = gameplay.documents.OfType<UIDocumentFTW>().First(d => d.GetQuestionInfo().Count > 1);
            Run("click " + doc.name, "wait 1");
            Assert.False(GrammarianInputManager.UsingVirtualMouse);
            // The first Document_Left switches to the virtual mouse, and the document is not
            // scrolled.
            Run("action Document_Left");
            Assert.True(GrammarianInputManager.UsingVirtualMouse);
            Assert.Equal(Vector2.zero, doc.scrollRect.content.anchoredPosition);
            // Each Document_Right moves one word, so minWordID presses reach the first slot's word
            // from word 0.
            for (int i = 0; i < doc.GetQuestionInfo()[0].minWordID; i++) Run("action Document_Right");
            Run("wait 0.1", "action Submit", "wait 0.5");
            Assert.Equal(1, doc.GenerateReport().correct);
            // The mouse moves back over another wrong word: it is the word clicked, and the virtual pointer goes.
            Run("word " + doc.tmpText.textInfo.wordInfo[doc.GetQuestionInfo()[1].minWordID].GetWord(), "wait 0.5");
            Assert.Equal(2, doc.GenerateReport().correct);
            Assert.False(GrammarianInputManager.UsingVirtualMouse);

            Run("action Cancel", "wait 1");
            Assert.Equal(UIDocument.Mode.Desk, doc.mode);
            Run("action Document_Left");
            // The BriefingObject's world position is projected to screen coordinates so that the
            // pointer can be steered onto it.
            PointTo(Camera.main.WorldToScreenPoint(Active<BriefingObject>().transform.position));
            Run("action Submit", "wait 0.5");
            Assert.True(gameplay.briefingUI.gameObject.activeInHierarchy);

            Run("click closeButton", "wait 0.5", "action Shortcut_Left", "wait 0.3");
            Assert.True(Active<CanvasPlayer>().inventoryUI.gameObject.activeInHierarchy);

            // A CT slot: Submit opens its list, the pad moves down one item and Submit picks it.
            var ct = gameplay.documents.OfType<UIDocumentCT>().First();
            Run("click closeButton", "wait 0.5", "click " + ct.name, "wait 1", "action Document_Left");
            for (int i = 0; i < ct.GetQuestionInfo()[0].minWordID; i++) Run("action Document_Right");
            Run("wait 0.1", "action Submit", "wait 0.5", "action Dropdown_Vertical -1", "action Dropdown_Submit", "wait 0.5");
            // Dropdown_Vertical -1 moves one item down the list, so Dropdown_Submit selects option
            // 1.
            Assert.Equal(1, ct.GetQuestionInfo()[0].selectedOpt);

            Run("unplug", "click dimUI");
            Assert.False(GrammarianInputManager.UsingVirtualMouse);
        }
    }
}
