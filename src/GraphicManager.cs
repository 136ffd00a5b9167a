/*
 * Keeps a list of distinct screen sizes and the index of the current one for a resolution menu,
 * rebuilt each time the object is enabled. On console and mobile platforms the list stays empty
 * and changes are ignored.
 */
using System.Collections.Generic;
using Grammarian.Gameplay;
using UnityEngine;

namespace Grammarian
{
    public class GraphicManager : PersistentObject<GraphicManager>
    {
        public List<Resolution> SupportedResolutions { get; private set; }
        public int SelectedResolution { get; private set; }

        public FullScreenMode Mode => Screen.fullScreenMode;

        protected override void OnEnable()
        {
            base.OnEnable();

            InitializeResolutions();
        }

        public void InitializeResolutions()
        {
            if (!CanChangeResolution())
            {
                SupportedResolutions = new List<Resolution>();
                return;
            }

            SupportedResolutions = GetSupportedResolutions();
            UpdateSelectedResolution();
        }

        public void ChangeResolution(Resolution resolution, FullScreenMode mode)
        {
            if (!CanChangeResolution())
                return;

            Application.targetFrameRate = -1;
            Screen.SetResolution(resolution.width, resolution.height, mode);
            // Screen.SetResolution takes effect after the current frame, so the selected index is
            // refreshed a few fixed steps later instead of immediately.
            Invoke(nameof(UpdateSelectedResolution), Time.fixedDeltaTime * 3);
        }

        /// <summary>
        /// Screen.resolutions can list one size several times with different refresh rates; only
        /// the first entry per width and height is kept.
        /// </summary>
        List<Resolution> GetSupportedResolutions()
        {
            List<Resolution> list = new List<Resolution>();

            Resolution[] ress = Screen.resolutions;
            foreach (Resolution r in ress)
            {
                if (list.FindIndex(x => x.height == r.height && x.width == r.width) < 0)
                    list.Add(r);
            }

            return list;
        }

        void UpdateSelectedResolution()
        {
            // -1 when the current window size is not in the list.
            SelectedResolution = SupportedResolutions.FindIndex(x => x.width == Screen.width && x.height == Screen.height);
        }

        public static bool CanChangeResolution()
        {
            return !Application.isConsolePlatform &&
                   !Application.isMobilePlatform;
        }
    }
}
