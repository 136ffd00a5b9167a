/*
 * Tracks which UIDocument objects are dropped on a tray trigger. Once the tray holds every
 * document listed by the gameplay canvas, it shows the done button and then the end-game popup. A
 * trigger entry registers a document and marks an overlap, but the overlap only takes effect when
 * the left mouse button is released, which plays the effects and refreshes. Leaving the trigger
 * unregisters the document and refreshes at once. Each refresh restarts a single coroutine, which
 * swaps the exit and done buttons immediately and shows the popup after m_popupDelay seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Grammarian.InputSystem;
using Grammarian.UI;

namespace Grammarian.Gameplay
{
    public class DocumentTray : MonoBehaviour
    {
        [SerializeField]
        private float m_popupDelay = 1f;
        [SerializeField]
        private ParticleSystem m_particle;        
        [SerializeField]
        private AudioReferer m_sfx;

        private CanvasGameplay m_gameplayCanvas;      
        private List<UIDocument> m_documents;
        private Coroutine m_coroutine;
        /// <summary>
        /// One flag for all documents: any entry sets it, and any exit or the next button release
        /// clears it.
        /// </summary>
        private bool m_overlapping;

        private void Awake()
        {
            m_overlapping = false;

            m_documents = new List<UIDocument>();
        }

        private void Start()
        {
            m_gameplayCanvas = FindObjectOfType<CanvasGameplay>();          
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            UIDocument document = collision.GetComponent<UIDocument>();
            if (document != null)
            {
                m_overlapping = true;

                RegisterDocument(document);
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            UIDocument document = collision.GetComponent<UIDocument>();
            if (document != null)
            {
                m_overlapping = false;

                UnregisterDocument(document);

                Refresh();
            }
        }

        private void Update()
        {
            // Reads the virtual mouse when GrammarianInputManager reports it in use, and the
            // legacy Input left button otherwise.
            bool mouseButtonUp = GrammarianInputManager.UsingVirtualMouse ? GrammarianInputManager.MouseState.leftButton.isUp : Input.GetMouseButtonUp(0);
            if (mouseButtonUp)
            {
                if (m_overlapping)
                {
                    m_sfx?.Play();
                    m_particle?.Play();

                    m_overlapping = false;

                    Refresh();
                }                
            }
        }

        private void RegisterDocument(UIDocument uiDocument)
        {
            if (!m_documents.Contains(uiDocument))
            {
                m_documents.Add(uiDocument);
            }
        }

        private void UnregisterDocument(UIDocument uiDocument)
        {
            m_documents.Remove(uiDocument);
        }

        /// <summary>
        /// Stopping the running coroutine means only the latest refresh can show the popup.
        /// </summary>
        private void Refresh()
        {
            if (m_coroutine != null)
            {
                StopCoroutine(m_coroutine);
            }

            m_coroutine = StartCoroutine(IE_Refresh());
        }

        private IEnumerator IE_Refresh()
        {
            CanvasPlayer playerCanvas = CanvasPlayer.GetActiveObject();
            // The result is taken before the wait, so the popup follows the tray contents at
            // refresh time, and a later refresh cancels this one.
            bool hasAllDocs = HasAllDocuments();

            playerCanvas.exitButton.gameObject.SetActive(!hasAllDocs);
            playerCanvas.doneButton.gameObject.SetActive(hasAllDocs);

            yield return new WaitForSeconds(m_popupDelay);

            if (hasAllDocs)
            {
                m_gameplayCanvas.DisplayEndGamePopup();
            }

            m_coroutine = null;
        }

        /// <summary>
        /// Equal counts plus every canvas document being registered means the tray holds exactly
        /// that set, since RegisterDocument never adds duplicates. For example, three canvas
        /// documents with two registered give false at the count check.
        /// </summary>
        private bool HasAllDocuments()
        {
            if (m_documents.Count == m_gameplayCanvas.documents.Count)
            {
                foreach (UIDocument document in m_gameplayCanvas.documents)
                {
                    if (!m_documents.Contains(document))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
