/*
 * Shows a marker next to a UIDocument. It mirrors the document's active state onto its sprite and
 * follows the document's position plus an offset while the document is in Desk mode. Once the
 * document reaches UI mode, the marker turns itself off.
 */
using UnityEngine;

namespace Grammarian.UI
{
    public class DocumentNotif : MonoBehaviour
    {
        [SerializeField] private Transform m_sprite;
        [SerializeField] private Vector3 m_offset;

        private UIDocument m_targetDocument;

        public void Initialize(UIDocument targetDocument)
        {
            m_targetDocument = targetDocument;
        }

        private void Update()
        {
            if(m_targetDocument == null)
            {
                // Until Initialize supplies a document, the marker does nothing.
                return;
            }

            if(m_targetDocument.gameObject.activeInHierarchy != m_sprite.gameObject.activeInHierarchy)
            {
                m_sprite.gameObject.SetActive(m_targetDocument.gameObject.activeInHierarchy);
            }

            if(m_targetDocument.mode == UIDocument.Mode.UI)
            {
                // A deactivated object gets no more Update calls, so the marker stays hidden until
                // something else reactivates it.
                gameObject.SetActive(false);
                return;
            }

            if (m_targetDocument.mode == UIDocument.Mode.Desk)
            {
                transform.position = m_targetDocument.transform.position + m_offset;
            }
        }
    }
}
