/*
 * Turns the hour and minute hands to the time from TimeManager every frame, and does nothing if no
 * TimeManager was found in Awake.
 */
using UnityEngine;

namespace Grammarian.Gameplay.Misc
{
    public class AlarmClock : MonoBehaviour
    {
        public Transform hour;
        public Transform minute;

        private TimeManager m_timeManager;

        private void Awake()
        {
            m_timeManager = TimeManager.GetActiveObject();
        }

        private void Update()
        {
            if (m_timeManager == null) return;
            Vector3 hourLocalEuler = hour.localEulerAngles;
            // Hours fold into a 12-hour dial with the minutes as a fraction: 15:30 gives 15.5 % 12
            // = 3.5, and 3.5 / 12 ≈ 0.29, about -105 degrees.
            float value = (((m_timeManager.Time.Hour + (m_timeManager.Time.Minute / 60f))) % 12f) / 12f;
            hourLocalEuler.z = Mathf.Lerp(0, -360, value);
            hour.localEulerAngles = hourLocalEuler;

            Vector3 minuteLocalEuler = minute.localEulerAngles;
            value = m_timeManager.Time.Minute / 60f;
            minuteLocalEuler.z = Mathf.Lerp(0, -360, value);
            minute.localEulerAngles = minuteLocalEuler;
        }
    }
}
