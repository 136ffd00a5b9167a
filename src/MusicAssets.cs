/*
 * Authoring asset for one music pack: the stage and item shown when it unlocks, plus the tracks it
 * contains, each with a resource path, artwork, credits, price and description.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Grammarian
{
    public class MusicAssets : ScriptableObject
    {
        public string unlockStageID;
        public string unlockItemName;
        public Sprite unlockIcon;
        public List<Source> sources;

        [Serializable]
        public struct Source
        {
            public string resourcePath;
            public Sprite image;
            public string title;
            public string artist;
            public int price;

            [TextArea()] public string description;
        }
    }
}
