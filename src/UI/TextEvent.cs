/*
 * Defines serializable event types so listeners can be wired in the Unity inspector to receive
 * text click details or text change index data.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Grammarian.UI
{
    [System.Serializable]
    public class TextEvent : UnityEvent<TextInfo> { }

    [System.Serializable]
    public struct TextInfo
    {
        public int firstIndex;
        public int characterIndex;
        public int characterLength;
        public int wordIndex;
        public string character;
        public string word;
        public Vector2 clickPosition;

        public void Reset()
        {
            // Indexes become -1 rather than 0, so a cleared record cannot be mistaken for a hit on
            // the first character or word.
            firstIndex = -1;
            characterIndex = -1;
            characterLength = 0;
            wordIndex = -1;
            character = "";
            word = "";
            clickPosition = Vector2.zero;
        }
    }

    [System.Serializable]
    public class TextChangeEvent : UnityEvent<TextChangeEvent.Info>
    {
        [System.Serializable]
        public struct Info
        {
            /// <summary>
            /// Jagged arrays, so each inner array can have its own length.
            /// </summary>
            public int[][] indexes;
            public int[][] charIndexes;
        }
    }
}
