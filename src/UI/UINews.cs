/*
 * Fills a news panel from a document consequence and then shows it, taking the image by ID from
 * DocumentAssets along with the title and body text; Close only hides it.
 */
using Grammarian.Document;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class UINews : MonoBehaviour
    {
        [SerializeField] private DocumentAssets m_documentAssets;
        [SerializeField] private Image m_image;
        [SerializeField] private TMP_Text m_title;
        [SerializeField] private TMP_Text m_content;

        public void Show(CGDocument.Consequence data)
        {
            m_image.sprite = m_documentAssets.GetNewsSprite(data.imageID);
            m_title.text = data.title;
            m_content.text = data.content;
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
