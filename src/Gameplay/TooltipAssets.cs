/*
 * Editor asset holding two pools of tooltip strings, wrong messages and worn-out messages, each
 * read back by a random pick.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Grammarian.Gameplay
{
    public class TooltipAssets : ScriptableObject
    {
        public List<string> wrongMessages;
        public List<string> wornOutMessages;

        public string GetWrongMessage()
        {
            // The int overload of Random.Range excludes the maximum, so every index from 0 to
            // Count-1 can be chosen.
            int ind = Random.Range(0, wrongMessages.Count);
            return wrongMessages[ind];
        }

        public string GetWornOutMessage()
        {
            int ind = Random.Range(0, wornOutMessages.Count);
            return wornOutMessages[ind];
        }
    }
}
