/*
 * Maps dialog tags to portraits and background sprites, and classifies dialog components by their
 * realName. Portrait lookup treats the player tag specially by reading the saved gender.
 * Background lookups need an exact tag match, while character-name detection accepts any name that
 * contains a known tag.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Sirenix.OdinInspector;
using FightersAPI;

namespace Grammarian {
    public class DialogAssets : ScriptableObject {
        [Serializable]
        public struct PortraitData {
            public string tag;
            public Sprite portrait;
        }

        [Serializable]
        public struct BackgroundData {
            public string tag;
            public Sprite image;
        }

        public const string NULL               = "null";
        public const string PLAYERTAG          = "[player]";
        /// <summary>
        /// The player tag with its brackets escaped, so a regular expression matches it literally.
        /// </summary>
        public const string REGEX_PLAYERTAG    = "\\[player\\]";
        public const string UNSELECTEDTAG      = "[unselected]";
        public const string INITIALIZETAG      = "[initialize]";

        [FoldoutGroup("Character Assets")]
        public Sprite maleCharacterSprite;

        [FoldoutGroup ("Character Assets")]
        public Sprite femaleCharacterSprite;

        [FoldoutGroup ("Board")]
        [ValueDropdown("DropdownVal")]
        public string                       introBoard;

        [FoldoutGroup ("Portrait")]
        public List<PortraitData>           characterData;

        [FoldoutGroup ("Element")]
        public List<BackgroundData>         backgroundOverrides;

        /// <summary>
        /// Supplies the ValueDropdown on introBoard, which refers to this property by name, with
        /// the realName of every board in the AW.Project asset loaded from Resources.
        /// </summary>
        Sirenix.OdinInspector.ValueDropdownList<string> DropdownVal {
            get {
                ValueDropdownList<string> list = new ValueDropdownList<string> ();
                AW.Project project = Resources.Load<AW.Project>("Arcweave/Project");
                foreach (AW.Board b in project.boards) {
                    list.Add (b.realName);
                }
                return list;
            }
        }

        public Sprite GetCharacterPortrait(string portraitTag){
            // The unselected marker is stripped first, so [unselected][player] resolves the same
            // way as [player].
            var fixedTag = portraitTag.Replace (UNSELECTEDTAG, "");
            // If reading the save fails, the error is swallowed and the tag is looked up in
            // characterData like any other tag.
            try {
                if(fixedTag == PLAYERTAG) {
                    return SavegameManager.Instance.data.playerGender == Gender.Female ? femaleCharacterSprite : maleCharacterSprite;
                }
            } catch {
            }

            int index = characterData.FindIndex (x => x.tag == fixedTag);
            return index < 0 ? null : characterData [index].portrait;
        }

        public bool IsCharacterNameComponent(AW.Component component){
            // Matches by substring, so a realName made of a tag plus extra text still counts; the
            // literal null name also counts.
            return component.realName == NULL || component.realName.Contains(PLAYERTAG) || characterData.FindIndex (x => component.realName.Contains (x.tag)) >= 0;
        }

        public bool ElementContainsBackground(AW.Element element) {
		    foreach(var component in element.components) {
		        if (IsBackroundComponent(component)) {
		            return true;
		        }
		    }

		    return false;
		}

        public AW.Component GetBackgroundComponent(AW.Element element){
            foreach(var component in element.components) {
                if (IsBackroundComponent(component)) {
                    return component;
                }
            }

		    return null;
        }

        public bool IsBackroundComponent(AW.Component component){
            // Unlike character names, backgrounds require realName to equal a tag exactly.
            return backgroundOverrides.FindIndex (x => x.tag == component.realName) >= 0;
        }

        public Sprite GetBackgroundImage(AW.Component component){
            return GetBackgroundImage (component.realName);
        }

        public Sprite GetBackgroundImage(string tag){
            // The first matching entry wins; an unknown tag yields null.
            int index = backgroundOverrides.FindIndex (x => x.tag == tag);
            return index < 0 ? null : backgroundOverrides [index].image;
        }
    }
}
