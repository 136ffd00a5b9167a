/*
 * Makes sure whichever camera is currently main has a LetterBoxer set to the designed aspect
 * ratio, checking every frame so a camera swapped in by a scene change is configured too. On
 * standalone builds the component can remove itself in Awake.
 */
using UnityEngine;

namespace Grammarian
{
    public class LetterboxHandler : MonoBehaviour
    {
        public bool autoDestroyOnPC = true;
        public Vector2 targetAspectRatio;

        Camera m_mainCam;

        void Awake()
        {
            if (autoDestroyOnPC && IsPC())
            {
                Destroy(this);
                return;
            }
        }

        void Update()
        {
            if (NeedUpdate())
            {
                SetupMainCamera(Camera.main);
            }
        }

        void SetupMainCamera(Camera mainCamera)
        {
            try
            {
                LetterBoxer lb = mainCamera.GetComponent<LetterBoxer>();
                if (lb == null)
                    lb = mainCamera.gameObject.AddComponent<LetterBoxer>();

                lb.referenceMode = LetterBoxer.ReferenceMode.DesignedAspectRatio;
                lb.x = targetAspectRatio.x;
                lb.y = targetAspectRatio.y;

                // Recorded only after setup succeeds, so a caught failure is retried on the next
                // frame.
                m_mainCam = Camera.main;
            }
            catch
            {
                // ignored
            }
        }

        bool IsPC()
        {
            return !Application.isConsolePlatform
                   && !Application.isMobilePlatform
                   && !Application.isEditor;
        }

        /// <summary>
        /// Unity's equality treats a destroyed camera as null, which also triggers setup.
        /// </summary>
        bool NeedUpdate()
        {
            return Camera.main != null
                   && (m_mainCam == null || m_mainCam != Camera.main);
        }
    }
}
