/*
 * Keeps a canvas inside the letterboxed area by moving it into camera space on the LetterBoxer's
 * camera. On standalone PC builds with destroyOnPC set, the component removes itself instead.
 */
using UnityEngine;

namespace Grammarian.UI
{
    /// <summary>
    /// Ensure canvas space is inside the LetterBox area.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class LetterboxedCanvas : MonoBehaviour
    {
        /// <summary>Remove this component on PC builds.</summary>
        public bool destroyOnPC = true;

        private Canvas m_canvas;
        private LetterBoxer m_letterBoxer;

        // Use this for initialization
        private void Awake()
        {
            if (destroyOnPC && IsPC())
            {
                Destroy(this);
                return;
            }

            m_canvas = GetComponent<Canvas>();
        }

        private bool IsPC()
        {
            // True only outside consoles, mobile and the editor, so the component stays active in
            // the editor.
            return !Application.isConsolePlatform && !Application.isMobilePlatform && !Application.isEditor;
        }

        private void Update()
        {
            // Searches each frame until a LetterBoxer exists, then switches the canvas once. If
            // that LetterBoxer is destroyed, the reference compares as null and the search
            // resumes.
            if (m_letterBoxer == null)
            {
                LetterBoxer camBoxer = FindObjectOfType<LetterBoxer>();

                if (camBoxer != null)
                {
                    m_letterBoxer = camBoxer;

                    m_canvas.renderMode = RenderMode.ScreenSpaceCamera;
                    m_canvas.worldCamera = m_letterBoxer.GetComponent<Camera>();
                }
            }
        }
    }
}
