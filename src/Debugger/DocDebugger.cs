/*
 * Runs an automated check over the documents in four lists of the document assets. Each document
 * is loaded alone, in debug mode, into an additive copy of the office scene and shown on the
 * gameplay canvas. Its rendered words are then compared with the words of its message text. Start
 * drives the run one document at a time and picks the CT or FTW checker; failures go into a shared
 * error log that is written as JSON once the last document is done.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using TMPro;

using Grammarian.Battle;
using Grammarian.Document;
using Grammarian.Gameplay;
using Grammarian.Screens;
using Grammarian.UI;

namespace Grammarian.Debugger
{
    public class DocDebugger : MonoBehaviour
    {
        /// <summary>
        /// Only the name of this object is used, to load, activate and unload the scene.
        /// </summary>
        [SerializeField] private Object m_officeScene = null;
        [SerializeField] private DocumentAssets m_docAssets = null;

        [SerializeField] private string m_outputLogPath = null;
        /// <summary>
        /// Values below 1 are raised to 1 for the length of the run.
        /// </summary>
        [SerializeField] private float m_timeScale;

        private ErrorLog m_errorLog = default;

        /// <summary>
        /// Debug mode is saved before any checker turns it on and restored only after every
        /// document has finished.
        /// </summary>
        private IEnumerator Start()
        {
            m_errorLog = new ErrorLog { errorData = new List<ErrorData>() };

            WaitForEndOfFrame wff = new WaitForEndOfFrame();

            yield return wff;

            bool defDebugMode = m_docAssets.debugMode;

            // Speeds up the three-second waits inside the checkers. At the end the time scale is
            // set to 1, not back to its earlier value.
            Time.timeScale = Mathf.Max(m_timeScale, 1);

            List<GDocument> allDocuments = new List<GDocument>();
            allDocuments.AddRange(m_docAssets.ctDocuments);
            allDocuments.AddRange(m_docAssets.ftwDocuments);
            allDocuments.AddRange(m_docAssets.storyDocuments);
            allDocuments.AddRange(m_docAssets.consequentialDocuments);

            // Every document whose type is not CT goes to the FTW checker.
            foreach (GDocument d in allDocuments)
            {
                yield return wff;

                if (d.documentType == DocumentType.CT)
                    yield return StartCoroutine(IE_DebugCT(d));
                else
                    yield return StartCoroutine(IE_DebugFTW(d));

                yield return wff;
            }

            Time.timeScale = 1;
            WriteErrorLog(m_errorLog);
            m_docAssets.debugMode = defDebugMode;
        }

        /// <summary>
        /// Sets debug mode with this document as the only debug document, then loads the office
        /// scene and makes it active, so new objects created during the check belong to that scene.
        /// </summary>
        private IEnumerator IE_DebugFTW(GDocument document)
        {
            WaitForEndOfFrame wff = new WaitForEndOfFrame();

            m_docAssets.debugMode = true;
            m_docAssets.debugDocuments = new List<GDocument>();
            m_docAssets.debugDocuments.Add(document);

            yield return SceneManager.LoadSceneAsync(m_officeScene.name, LoadSceneMode.Additive);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(m_officeScene.name));

            CanvasGameplay gameplayCanvas = null;

            // Polls each frame until the canvas exists and holds at least one document, then waits
            // one more frame before selecting the first one.
            while (gameplayCanvas == null)
            {
                yield return wff;
                gameplayCanvas = FindObjectOfType<CanvasGameplay>();
            }

            while (gameplayCanvas.documents.Count <= 0)
                yield return wff;
    
            yield return wff;

            var uiDoc = gameplayCanvas.documents[0].GetComponent<UIDocumentFTW>();
            gameplayCanvas.SelectDocument(uiDoc);

            // Gives the selected document three scaled seconds to lay out its text before the
            // check.
            yield return new WaitForSeconds(3);

            // Each question's words, from minWordID to maxWordID, in the TextMeshPro word info
            // must match the same positions in the message once every placeholder is filled with
            // its option's first text. Only the first mismatch in a question is recorded. An
            // out-of-range index throws and ends the loop, and the exception text becomes the
            // error.
            var questionInfo = uiDoc.GetQuestionInfo();
            var words = TextUtility.GetWords(GetFTWDocString(document));
            var errorMsg = "";

            try
            {
                foreach (var q in questionInfo)
                {
                    for (int wordIndex = q.minWordID; wordIndex <= q.maxWordID; wordIndex++)
                    {
                        string wordInfo = uiDoc.tmpText.textInfo.wordInfo[wordIndex].GetWord();
                        string msgWord = words[wordIndex];

                        if (wordInfo != msgWord)
                        {
                            errorMsg += $"unmatched word {wordInfo} != {msgWord} in index:{wordIndex}\n";
                            break;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                errorMsg += e.ToString();
            }

            if (string.IsNullOrEmpty(errorMsg))
                Debug.LogFormat("+++ {0}-{1} is valid +++", document.documentType, document.documentID);
            else
            {
                Debug.LogErrorFormat("--- {0}-{1} is invalid ---\n{2}", document.documentType, document.documentID, errorMsg);
                m_errorLog.errorData.Add(new ErrorData { documentType = document.documentType.ToString(), documentID = document.documentID, error = errorMsg });
            }

            // Unloading the office scene and reactivating this debugger's scene restores the
            // starting state for the next document.
            yield return SceneManager.UnloadSceneAsync(m_officeScene.name, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
            yield return wff;

            SceneManager.SetActiveScene(this.gameObject.scene);
            yield return wff;
        }

        private string GetFTWDocString(GDocument document)
        {
            string msg = document.cleanedMessage;

            try
            {
                for (int o = 0; o < document.options.Count; o++)
                {
                    string placeholder = string.Format("[{0}]", o);
                    msg = msg.Replace(placeholder, document.options[o].texts[0]);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString());
            }

            return msg;
        }

        /// <summary>
        /// Works like the FTW check but tries every option of every question. Each option is
        /// selected in turn, written back, and the UI refreshed; after ten frames the rendered
        /// words are compared.
        /// </summary>
        private IEnumerator IE_DebugCT(GDocument document)
        {
            WaitForEndOfFrame wff = new WaitForEndOfFrame();

            m_docAssets.debugMode = true;
            m_docAssets.debugDocuments = new List<GDocument>();
            m_docAssets.debugDocuments.Add(document);

            yield return SceneManager.LoadSceneAsync(m_officeScene.name, LoadSceneMode.Additive);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(m_officeScene.name));

            CanvasGameplay gameplayCanvas = null;

            while (gameplayCanvas == null)
            {
                yield return wff;
                gameplayCanvas = FindObjectOfType<CanvasGameplay>();
            }

            while (gameplayCanvas.documents.Count <= 0)
                yield return wff;

            yield return wff;

            var uiDoc = gameplayCanvas.documents[0].GetComponent<UIDocumentCT>();
            gameplayCanvas.SelectDocument(uiDoc);

            yield return new WaitForSeconds(3);

            string errorMsg = "";

            for (int q = 0, questionCount = uiDoc.GetQuestionInfo().Count; q < questionCount; q++)
            {
                for (int o = 0, optionCount = uiDoc.GetQuestionInfo()[q].options.Count; o < optionCount; o++)
                {
                    // Only question q changes here. Earlier questions keep their last option, so
                    // later questions are checked against those selections.
                    var questionInfo = uiDoc.GetQuestionInfo();
                    var qInfo = questionInfo[q];
                    qInfo.selectedOpt = o;
                    questionInfo[q] = qInfo;
                    uiDoc.SetQuestionInfo(questionInfo);
                    uiDoc.UpdateUI();

                    // Ten end-of-frame waits let the refreshed text lay out before its word info
                    // is read.
                    for (int w = 0; w < 10; w++)
                        yield return wff;

                    string error = GetErrorCT(uiDoc);

                    if (string.IsNullOrEmpty(error) == false)
                        errorMsg += error;
                }
            }

            if (string.IsNullOrEmpty(errorMsg))
                Debug.LogFormat("+++ {0}-{1} is valid +++", document.documentType, document.documentID);
            else
            {
                Debug.LogErrorFormat("--- {0}-{1} is invalid ---\n{2}", document.documentType, document.documentID, errorMsg);
                m_errorLog.errorData.Add(new ErrorData { documentType = document.documentType.ToString(), documentID = document.documentID, error = errorMsg });
            }

            yield return SceneManager.UnloadSceneAsync(m_officeScene.name, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
            yield return wff;

            SceneManager.SetActiveScene(this.gameObject.scene);
            yield return wff;
        }

        /// <summary>
        /// Builds the expected text for the current selections. Here placeholders are numbered by
        /// question, whereas in the FTW text they are numbered by option.
        /// </summary>
        private string GetCTDocString(UIDocumentCT uiDocument)
        {
            string msg = uiDocument.Document.cleanedMessage;

            List<UIDocumentCT.QuestionInfo> qInfo = uiDocument.GetQuestionInfo();

            for (int q = 0; q < qInfo.Count; q++)
            {
                string placeholder = string.Format("[{0}]", q);
                msg = msg.Replace(placeholder, qInfo[q].SelectedOption);   
            }

            return msg;
        }

        /// <summary>
        /// Uses the same word-by-word comparison as the FTW check, against the text from
        /// GetCTDocString.
        /// </summary>
        private string GetErrorCT(UIDocumentCT uiDocument)
        {
            string errorMsg = "";
            var words = TextUtility.GetWords(GetCTDocString(uiDocument));
            var questionInfo = uiDocument.GetQuestionInfo();

            try
            {
                foreach(var q in questionInfo)
                {
                    for (int wordIndex = q.minWordID; wordIndex <= q.maxWordID; wordIndex++)
                    {
                        string wordInfo = uiDocument.tmpText.textInfo.wordInfo[wordIndex].GetWord();
                        string msgWord = words[wordIndex];

                        if (wordInfo != msgWord)
                        {
                            errorMsg += $"unmatched word {wordInfo} != {msgWord} in index:{wordIndex}\n";
                            break;  
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                errorMsg += e.ToString();
            }

            return errorMsg;
        }

        /// <summary>
        /// Creates the output folder if it is missing, then writes the log as indented JSON,
        /// replacing any existing file.
        /// </summary>
        private void WriteErrorLog(ErrorLog log)
        {
            string dirPath = System.IO.Path.GetDirectoryName(m_outputLogPath);
            if (string.IsNullOrEmpty(dirPath) == false && System.IO.Directory.Exists(dirPath) == false)
                System.IO.Directory.CreateDirectory(dirPath);

            string jsonString = JsonUtility.ToJson(log, true);
            System.IO.File.WriteAllText(m_outputLogPath, jsonString);
            Debug.Log("===== Error log is written to: " + m_outputLogPath);
        }

        /// <summary>
        /// One failed document: its type name, its ID and the accumulated error text.
        /// </summary>
        [System.Serializable]
        public struct ErrorData
        {
            public string documentType;
            public string documentID;
            public string error;
        }

        [System.Serializable]
        public struct ErrorLog
        {
            public List<ErrorData> errorData;
        }
    }
}
