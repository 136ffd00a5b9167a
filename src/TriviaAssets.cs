/*
 * Hands out one trivia message per call without repeats until all have been shown, by walking a
 * shuffled list of message positions kept in the save data. The list is rebuilt and restarted when
 * the message count changes or every entry has been used.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Grammarian
{
    using Gameplay;

    public class TriviaAssets : ScriptableObject
    {
        public bool enable;
        
        [TextArea] public List<string> triviaMessages = new List<string>();


        public string GetTriviaOfTheDay()
        {
            if (triviaMessages == null || triviaMessages.Count == 0)
                return "";

            SavegameData.TriviaData triviaData = SavegameManager.Instance.data.triviaData;

            // A length mismatch means messages were added or removed since the list was saved; a
            // current index at or past the count means the list is used up.
            if (triviaData.listOfTriviaIndex.Count != triviaMessages.Count || triviaData.currentTriviaIndex >= triviaMessages.Count)
            {
                triviaData.currentTriviaIndex = 0;
                triviaData.listOfTriviaIndex = PopulateAndShuffleTrivia(triviaMessages.Count);
            }

            int idx = triviaData.listOfTriviaIndex[triviaData.currentTriviaIndex];
            string trivia = "";
            // A stored position outside the current messages restarts with a new list and returns
            // the first message.
            if (idx >= 0 && idx < triviaMessages.Count)
            {
                trivia = triviaMessages[idx];
            }
            else
            {
                triviaData.currentTriviaIndex = 0;
                triviaData.listOfTriviaIndex = PopulateAndShuffleTrivia(triviaMessages.Count);
                trivia = triviaMessages[0];
            }

            triviaData.currentTriviaIndex++;
            // The changed trivia data is written back into the save data so the next call
            // continues from it.
            SavegameManager.Instance.data.triviaData = triviaData;

            return trivia;
        }

        private static List<int> PopulateAndShuffleTrivia(int count)
        {
            List<int> list = new List<int>();
            
            for (int i = 0; i < count; i++)
            {
                list.Add(i);      
            }
            
            list = list.Shuffle();
            return list;
        }
    }
}
