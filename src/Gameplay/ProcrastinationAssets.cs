/*
 * Editor asset listing procrastination entries, each with title, duration text, sprite and
 * description; GetRandomData picks one entry.
 */
using System.Collections.Generic;
using UnityEngine;
using Stage;

namespace Grammarian.Gameplay
{
    public class ProcrastinationAssets : ScriptableObject
    {
        [System.Serializable]
        public struct Data
        {
            public string title;
            public string duration;
            public Sprite sprite;
            [TextArea]
            public string description;
        }

        public List<Data> data;

        public Data GetRandomData()
        {
            // The int overload of Random.Range excludes the upper bound, so indices run from 0 to
            // Count-1 with equal chance.
            return data[Random.Range(0, data.Count)];
        }
    }
}
