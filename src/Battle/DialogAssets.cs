/*
 * Stores three lists of dialog lines, one per outcome type, and returns a randomly chosen line
 * from the list for the requested type.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Grammarian.Battle
{    
    public class DialogAssets : ScriptableObject
    {
        public enum Type
        {
            Correct, Wrong, Missing,
        }

        [SerializeField] private List<string> m_correctLines = null;
        [SerializeField] private List<string> m_wrongLines = null;
        [SerializeField] private List<string> m_missingLines = null;

        public string GetLine(Type dialogType)
        {
            switch (dialogType)
            {
                case Type.Correct:
                    return GetRandomLine(m_correctLines);
                case Type.Wrong:
                    return GetRandomLine(m_wrongLines);
                case Type.Missing:
                    return GetRandomLine(m_missingLines);
                default:
                    return "";
            }
        }

        /// <summary>
        /// The integer form of Random.Range excludes its upper bound, so every drawn index is in
        /// range. An empty or null list throws inside the try and yields an empty string.
        /// </summary>
        private string GetRandomLine(List<string> lines)
        {
            try
            {
                int rand = Random.Range(0, lines.Count);
                return lines[rand];
            }
            catch { }

            return "";
        }
    }
}
