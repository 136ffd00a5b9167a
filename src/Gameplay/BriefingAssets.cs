/*
 * Holds an editor-authored list of briefing topics, each with its own subtopics, and answers
 * lookups over them by string id. The topic lookup returns the first topic whose id matches. The
 * subtopic lookups scan topics in list order and stop at the first match. Each lookup has a
 * fallback value for when nothing matches. Topic and Subtopic can also turn their string id into
 * an integer through StageInfo, yielding 0 if that call throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Grammarian.Gameplay
{
    public class BriefingAssets : ScriptableObject
    {
        public List<Topic> topics;

        /// <summary>
        /// The nullable return lets callers detect a miss, since Topic is a struct and cannot be
        /// null itself.
        /// </summary>
        public Topic? GetTopic(string topicID)
        {
            int index = topics.FindIndex(x => x.id == topicID);
            if(index >= 0)
            {
                return topics[index];
            }
            return null;
        }

        public string GetTopicID(string subtopicID)
        {
            foreach(var topic in topics)
            {
                int index = topic.subtopics.FindIndex(x => x.id == subtopicID);
                if(index >= 0)
                {
                    return topic.id;
                }
            }
            // An empty string means no topic holds that subtopic id; a duplicated id resolves to
            // the earliest topic in the list.
            return "";
        }

        public int GetPassingGrade(string briefingID)
        {
            foreach (var topic in topics)
            {
                int index = topic.subtopics.FindIndex(x => x.id == briefingID);
                if (index >= 0)
                {
                    return topic.subtopics[index].passingGrade;
                }
            }
            // An id that matches no subtopic yields a passing grade of 0.
            return 0;
        }

        [Serializable]
        public struct Topic
        {
            public string id;
            public string title;
            public Transform pageView;
            public List<Subtopic> subtopics;

            public int GetIntID()
            {
                try
                {
                    return StageInfo.Instance.GetIntID(id);
                }
                catch
                {
                    //do nothing
                }
                return 0;
            }
        }

        [Serializable]
        public struct Subtopic
        {
            public string id;
            public string title;
            public int passingGrade;
            public Transform pageView;

            public int GetIntID()
            {
                try
                {
                    return StageInfo.Instance.GetIntID(id);
                }
                catch
                {
                    //do nothing
                }
                return 0;
            }
        }
    }
}
