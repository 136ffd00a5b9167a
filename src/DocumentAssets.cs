/*
 * Selects the documents for one briefing from serialized pools. It mixes the current subtopic,
 * earlier subtopics of the same topic and earlier topics in proportions taken from
 * GameplaySettings. Briefing IDs group into topics by their hundreds, so 305 and 301 share a topic
 * while 299 does not. GetDocuments filters each pool and asks PickDocuments for random key-unique
 * picks from each tier. It then tops up any shortfall from all tiers together and returns story
 * and consequential documents separately when requested. Editor debug mode bypasses all of this.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Grammarian.Document;
using Sirenix.OdinInspector;

namespace Grammarian {
    public class DocumentAssets : ScriptableObject {
        [Serializable]
        struct DebugData {
            public DocumentType documentType;
            public string       documentID;
        }

        [Serializable]
        public struct ImageData {
            public string id;
            public Sprite sprite;
        }

        [Header("Documents")]
        [FoldoutGroup("Documents")]
        public bool useBrirelinAPI;

        [FoldoutGroup ("Documents")]
        public string               ctPath;
        [FoldoutGroup ("Documents")]
        public string               ftwPath;
        [FoldoutGroup ("Documents")]
        public string               storyPath;
        [FoldoutGroup ("Documents")]
        public string               consequentialPath;

        [FoldoutGroup ("Documents")]
        public List<GDocument>      ctDocuments;
        [FoldoutGroup ("Documents")]
        public List<GDocument>      ftwDocuments;
        [FoldoutGroup ("Documents")]
        public List<GDocument>      storyDocuments;
        [FoldoutGroup ("Documents")]
        public List<CGDocument>     consequentialDocuments;

        [Header("Consequence Assets")]
        [BoxGroup("Consequential Document")]
        public List<ImageData>      consequenceImages;

        [Header("Debug")]
        [FoldoutGroup("Debug")]
        public bool                 debugMode;
        [FoldoutGroup ("Debug")]
        public string               debugPath;
        [FoldoutGroup("Debug")]
        [Tooltip("buat milih data yang sudah ada di list CTDocuments & FTWDocuments")]
        [SerializeField]
        List<DebugData>             debugData;
        [FoldoutGroup("Debug")]
        public List<GDocument>      debugDocuments;

        /// <summary>
        /// Each out list is freshly created, so callers receive non-null lists even when nothing
        /// matches.
        /// </summary>
        public void GetDocuments(int briefingIntID, int count, out List<GDocument> normalDocuments, 
            out List<GDocument> storyDocuments, out List<CGDocument> consequentialDocuments,
            bool includeStoryDocuments = true, bool includeConsequentialDocuments = true) {
            normalDocuments = new List<GDocument> ();
            storyDocuments = new List<GDocument> ();
            consequentialDocuments = new List<CGDocument> ();

            // Debug mode applies only inside the editor; when it is active, only debugDocuments
            // are returned and the story and consequential lists stay empty.
            if (debugMode && Application.isEditor) {
                normalDocuments.AddRange (debugDocuments);
                return;
            }

            //pisahin FTW & CT berdasarkan briefingIntID
            List<GDocument> currFTW = ftwDocuments.FindAll(x => x.briefingIntID == briefingIntID);
            List<GDocument> currCT = ctDocuments.FindAll(x => x.briefingIntID == briefingIntID);

            // For briefingIntID 305, prevFTW and prevCT hold IDs 300 to 304, and the trimmed lists
            // hold IDs below 300.
            List<GDocument> prevFTW = ftwDocuments.FindAll (x => x.briefingIntID < briefingIntID && x.briefingIntID / 100 == briefingIntID / 100);
            List<GDocument> prevCT = ctDocuments.FindAll (x => x.briefingIntID < briefingIntID && x.briefingIntID / 100 == briefingIntID / 100);

            List<GDocument> prevFTWtrimmed = ftwDocuments.FindAll (x => x.briefingIntID < briefingIntID && x.briefingIntID / 100 < briefingIntID / 100);
            List<GDocument> prevCTtrimmed = ctDocuments.FindAll (x => x.briefingIntID < briefingIntID && x.briefingIntID / 100 < briefingIntID / 100);

            // The shares are truncated: with count 10 and fractions 0.5, 0.3 and 0.2 the tiers ask
            // for 5, 3 and 2, while 0.33 each gives 3, 3 and 3 and leaves one slot for the top-up
            // below.
            int currCount = Math.Max(1, (int)(count * GameplaySettings.Instance.document.PCurrentSubtopic)); // pastiin ambil dokumen di subtopic ini
            int prevCount = (int)(count * GameplaySettings.Instance.document.PCurrentTopic);
            int prevTrimCount = (int)(count * GameplaySettings.Instance.document.PPreviousSubtopic);

            //current dc pick
            List<GDocument> li = new List<GDocument> ();
            li.AddRange(currFTW);
            li.AddRange(currCT);
            // PickDocuments removes the picked entries from li, so li is cleared and refilled for
            // each tier.
            normalDocuments.AddRange(PickDocuments(li, currCount));
            li.Clear ();

            //previous dc pick
            li.AddRange (prevFTW);
            li.AddRange (prevCT);
            normalDocuments.AddRange (PickDocuments (li, prevCount));
            li.Clear ();

            //previous dc pick (trimmed)
            li.AddRange (prevFTWtrimmed);
            li.AddRange (prevCTtrimmed);
            normalDocuments.AddRange (PickDocuments (li, prevTrimCount));

            // A shortfall comes from truncation or from a tier holding fewer distinct documents
            // than its share; it is filled from all tiers at once.
            int countOffset = count - normalDocuments.Count;
            if (countOffset > 0) {
                li.Clear ();
                //clearin lagi dokumen2 yang udah kepake

                li.AddRange (currCT);
                li.AddRange (currFTW);
                li.AddRange (prevCT);
                li.AddRange (prevFTW);
                li.AddRange (prevCTtrimmed);
                li.AddRange (prevFTWtrimmed);

                // Documents already chosen are removed by the same key PickDocuments uses (type,
                // message and ID), so the top-up cannot repeat one.
                foreach (var doc in normalDocuments) {
                    li.RemoveAll (x => x.documentType == doc.documentType &&
                            x.message == doc.message &&
                            x.documentID == doc.documentID);
                }

                // The total can still end below count when the pools run out.
                countOffset = Math.Min (countOffset, li.Count);
                normalDocuments.AddRange (PickDocuments (li, countOffset));
            }

            if (includeStoryDocuments) {
                // The this. prefix selects the serialized field, because the out parameter has the
                // same name; only documents for exactly this briefing are included.
                List<GDocument> storyDocumentsToAdd =
                    this.storyDocuments.FindAll (x => x.briefingIntID == briefingIntID);

                if (storyDocumentsToAdd != null && storyDocumentsToAdd.Count > 0) {
                    storyDocuments.AddRange(storyDocumentsToAdd);
                }
            }

            if (includeConsequentialDocuments) {
                List<CGDocument> consequentialDocumentsToAdd =
                    this.consequentialDocuments.FindAll (x => x.briefingIntID == briefingIntID);

                if (consequentialDocumentsToAdd != null && consequentialDocumentsToAdd.Count > 0) {
                    consequentialDocuments.AddRange(consequentialDocumentsToAdd);
                }
            }
        }

        /// <summary>
        /// Draws up to count documents at random and mutates list: after each draw, every entry
        /// with the same type, message and ID is removed. Duplicates by key are therefore never
        /// returned twice, and the result can be shorter than count, or empty when count is zero or
        /// less.
        /// </summary>
        List<GDocument> PickDocuments(List<GDocument> list, int count) {
            //pastiin no duplicat keynya
            List<GDocument> res = new List<GDocument> ();
            //pick sekian documents
            for(int i = 0; i < count; i++) {
                if (list.Count <= 0) break;
                GDocument doc = list [UnityEngine.Random.Range (0, list.Count)];
                res.Add (doc);
                list.RemoveAll (x => x.documentType == doc.documentType &&
                        x.message == doc.message &&
                        x.documentID == doc.documentID);
            }
            return res;
        }

        /// <summary>
        /// Keeps the first occurrence of each document as judged by List.Contains, which uses
        /// GDocument equality rather than the type, message and ID key used elsewhere.
        /// </summary>
        List<GDocument> CleanSimilarDocuments(List<GDocument> sources){
            List<GDocument> res = new List<GDocument> ();
            foreach (var doc in sources) {
                if (!res.Contains (doc)) {
                    res.Add (doc);
                }
            }
            return res;
        }

        List<GDocument> TrimDocuments(List<GDocument> sources, List<GDocument> references){
            // Keeps, in order, the sources not found in references, using the same List.Contains
            // equality.
            return sources.FindAll (x => !references.Contains (x));
        }
        
        public Sprite GetNewsSprite(string imageID)
        {
            // The first entry with a matching id wins; an unknown id returns null.
            var index = consequenceImages.FindIndex(x => x.id == imageID);
            
            if (index >= 0) return consequenceImages[index].sprite;

            return null;
        }
    }
}
