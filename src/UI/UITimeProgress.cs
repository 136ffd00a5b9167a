/*
 * Draws a progress bar that empties as game time moves from minTime to maxTime, with its colour
 * blended between configured stops. While enabled it subscribes Repaint to the active
 * TimeManager's tick and re-parses both bounds. Each tick sets the fill to the fraction of the
 * span still remaining, then picks a colour between the neighbouring stops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class UITimeProgress : MonoBehaviour
    {
        /// <summary>
        /// A colour stop. The two searches in GetInterpolatedColor expect the list sorted by
        /// ascending valuePoint.
        /// </summary>
        [System.Serializable]
        public struct InterpolateData
        {
            [Range(0, 1)]
            public float valuePoint;
            public Color color;
        }

        public Image progressbar;
        public string            minTime;
        public string            maxTime;

        public List<InterpolateData> interpolation;

        public Gameplay.CanvasGameplay m_gameplayManager;

        DateTime m_sTime;
        DateTime m_eTime;
        /// <summary>
        /// The length of the span in minutes; Repaint divides by it.
        /// </summary>
        float    m_totalMinutes;

        private void OnEnable()
        {
            if (m_gameplayManager == null)
            {
                m_gameplayManager = FindObjectOfType<Gameplay.CanvasGameplay>();
            }

            // The tick is subscribed on enable and removed on disable and destroy, so re-enabling
            // does not stack handlers.
            AddListener();
        }

        private void OnDisable()
        {
            RemoveListener();
        }

        private void OnDestroy()
        {
            RemoveListener();
        }

        private void AddListener()
        {
            Gameplay.TimeManager timeManager = PersistentObject<Gameplay.TimeManager>.GetActiveObject();
            if (timeManager != null)
            {
                timeManager.OnTicking += Repaint;
            }

            // The bounds are parsed again on every enable, so edited strings take effect the next
            // time the bar is shown.
            InitializeTime();
        }

        private void RemoveListener()
        {
            Gameplay.TimeManager timeManager = PersistentObject<Gameplay.TimeManager>.GetActiveObject();
            if (timeManager != null)
            {
                timeManager.OnTicking -= Repaint;
            }
        }

        void InitializeTime()
        {
            m_sTime = Gameplay.TimeManager.ParseTime(minTime);
            m_eTime = Gameplay.TimeManager.ParseTime(maxTime);

            m_totalMinutes = (float)(m_eTime - m_sTime).TotalMinutes;
        }

        public void Repaint(Gameplay.TimeManager timeManager)
        {
            try
            {
                // Until a CanvasGameplay is found, each tick draws the bar empty and skips the
                // time calculation.
                if (m_gameplayManager == null)
                {
                    m_gameplayManager = FindObjectOfType<Gameplay.CanvasGameplay>();

                    progressbar.fillAmount = 0;
                    progressbar.color = GetInterpolatedColor(progressbar.fillAmount);

                    return;
                }

                float currentMinutes = (float)(timeManager.Time - m_sTime).TotalMinutes;

                // For a 600-minute span with 180 minutes elapsed, the fill is 1 - 0.3 = 0.7. Times
                // before the start clamp to 1, and times after the end clamp to 0.
                progressbar.fillAmount = Mathf.Clamp01(1.0f - (currentMinutes / m_totalMinutes));

                progressbar.color = GetInterpolatedColor(progressbar.fillAmount);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        public Color GetInterpolatedColor(float progress)
        {
            // Defaults cover progress outside every stop. The loops then pick the highest stop at
            // or below progress and the lowest stop at or above it.
            InterpolateData A = interpolation[interpolation.Count - 1];
            InterpolateData B = interpolation[0];

            for (int i = interpolation.Count - 1; i >= 0; i--)
            {
                if (interpolation[i].valuePoint <= progress)
                {
                    A = interpolation[i];
                    break;
                }
            }

            for (int i = 0; i < interpolation.Count; i++)
            {
                if (interpolation[i].valuePoint >= progress)
                {
                    B = interpolation[i];
                    break;
                }
            }

            try
            {
                // With stops at 0, 0.5 and 1, progress 0.7 gives A at 0.5, B at 1 and a blend
                // factor of 0.4. An exact hit on a stop gives A and B the same point, so its
                // colour is used directly.
                Color color = Color.Lerp(A.color, B.color, (progress - A.valuePoint) / (B.valuePoint - A.valuePoint));
                if (A.valuePoint == B.valuePoint)
                {
                    color = A.color;
                }

                return color;
            }
            catch
            {
                // If the list lookup or blend throws, the bar keeps its current colour.
                return progressbar.color;
            }
        }
    }
}
