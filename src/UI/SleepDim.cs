/*
 * Plays the sleep transition over the dim overlay. Show starts IE_Play, which sets the bars and
 * clock to their start values, then fades the overlay in while lowering the active music. It then
 * runs four parallel count-ups from start to end values for stayDuration, fades back out, restores
 * the music volume, hides itself and calls onCompleted. The count-ups share the Set*UI helpers,
 * which write into the bar images and texts.
 */
using DG.Tweening;
using Grammarian.Gameplay;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class SleepDim : UIDim
    {
        [Header("Parameters")]
        public float fadeDuration;
        public float stayDuration;

        [Header("Components")]
        public Image staminaBar;
        public Image moodBar;
        public Image timeBar;
        public TMP_Text staminaTxt;
        public TMP_Text timeTxt;
        public TMP_Text ampmTxt;

        [Header("Sounds")]
        public AudioReferer sleepSound;

        public void Show(float startStamina, float endStamina, float startMood, float endMood, string startTime, string endTime, float startTimebar, float endTimebar, UnityAction onCompleted = null)
        {
            // An active object means a transition is already running, so a second call is ignored,
            // including its callback.
            if (gameObject.activeInHierarchy)
            {
                return;
            }

            sleepSound?.Play();

            gameObject.SetActive(true);
            StartCoroutine(IE_Play(startStamina, endStamina, startMood, endMood, startTime, endTime, startTimebar, endTimebar, onCompleted));
        }

        private IEnumerator IE_Play(float startStamina, float endStamina, float startMood, float endMood, string startTime, string endTime, float startTimebar, float endTimebar, UnityAction onCompleted)
        {
            SetStaminaUI(startStamina);
            SetMoodUI(startMood);
            SetTimeUI(TimeManager.ParseTime(startTime));
            SetTimebar(startTimebar);

            Image dimImg = GetComponent<Image>();
            MusicManager musicManager = PersistentObject<AudioManager>.GetActiveObject().GetComponent<MusicManager>();
            float sAudioVol = musicManager.ActiveSource.volume;
            // Music drops to a tenth of its starting volume and later returns to the captured
            // start: 0.8 goes to 0.08 and back to 0.8.
            float mEndAudioVol = sAudioVol * 0.1f;

            Tween musicTween = DOTween.To(() => musicManager.ActiveSource.volume, x => musicManager.ActiveSource.volume = x, mEndAudioVol, fadeDuration);
            // Only alpha changes; the overlay keeps its own colour and reaches 0.9 opacity.
            Tween imgTween = dimImg.DOColor(new Color(dimImg.color.r, dimImg.color.g, dimImg.color.b, 0.9f), fadeDuration);
            Sequence seq = DOTween.Sequence();
            seq.Join(musicTween);
            seq.Join(imgTween);
            yield return seq.WaitForCompletion();

            StartCoroutine(IE_Stamina(startStamina, endStamina, stayDuration));
            StartCoroutine(IE_Mood(startMood, endMood, stayDuration));
            // The clock advances in 20 equal steps across stayDuration.
            StartCoroutine(IE_Time(startTime, endTime, stayDuration, 20));
            StartCoroutine(IE_Timebar(startTimebar, endTimebar, stayDuration));

            // Waits one physics step beyond the time the count-ups were given before fading out.
            yield return new WaitForSeconds(stayDuration + Time.fixedDeltaTime);

            musicTween = DOTween.To(() => musicManager.ActiveSource.volume, x => musicManager.ActiveSource.volume = x, sAudioVol, fadeDuration);
            imgTween = dimImg.DOColor(new Color(dimImg.color.r, dimImg.color.g, dimImg.color.b, 0f), fadeDuration);
            seq = DOTween.Sequence();
            seq.Join(musicTween);
            seq.Join(imgTween);
            yield return seq.WaitForCompletion();

            gameObject.SetActive(false);

            onCompleted?.Invoke();
        }

        private IEnumerator IE_Stamina(float startVal, float endVal, float duration)
        {
            WaitForEndOfFrame fWaiter = new WaitForEndOfFrame();
            float t = 0f;
            // Duration is at least one physics step, so t / duration never divides by zero. The
            // final set snaps to the exact end value after frame-time overshoot.
            duration = Math.Max(duration, Time.fixedDeltaTime);
            SetStaminaUI(startVal);

            while (t < duration)
            {
                yield return fWaiter;
                t += Time.deltaTime;
                SetStaminaUI(Mathf.Lerp(startVal, endVal, t / duration));
            }

            SetStaminaUI(endVal);
        }

        private IEnumerator IE_Mood(float startVal, float endVal, float duration)
        {
            WaitForEndOfFrame fWaiter = new WaitForEndOfFrame();
            float t = 0f;
            duration = Mathf.Max(duration, Time.fixedDeltaTime);
            SetMoodUI(startVal);

            while (t < duration)
            {
                yield return fWaiter;
                t += Time.deltaTime;
                SetMoodUI(Mathf.Lerp(startVal, endVal, t / duration));
            }

            SetMoodUI(endVal);
        }

        private IEnumerator IE_Time(string startVal, string endVal, float duration, int ticks)
        {
            WaitForSeconds tickWaiter = new WaitForSeconds(duration / ticks);
            DateTime cTime = TimeManager.ParseTime(startVal);
            DateTime eTime = TimeManager.ParseTime(endVal);

            // An end time earlier than the start is taken as falling on the next day. For 22:00 to
            // 06:00 the difference is -16 hours, which casts to 0 days; adding one moves the end a
            // day ahead, giving a span of 480 minutes.
            if (eTime < cTime)
            {
                int numOfDays = 1 + (int)((eTime - cTime).TotalHours / 24);
                eTime = eTime.AddDays(numOfDays);
            }

            TimeSpan difference = eTime.Subtract(cTime);
            // Whole minutes per tick, truncated: 480 minutes over 20 ticks is 24 each. With 490
            // minutes it is still 24, and the last 10 minutes appear only at the final snap.
            int incMinute = (int)((float)difference.TotalMinutes / ticks);
            int remainder = (int)difference.TotalMinutes;
            int t = 0;
            SetTimeUI(cTime);

            while (t < ticks)
            {
                yield return tickWaiter;
                // Capped by the minutes still left, so the clock never passes the end time.
                int addVal = Mathf.Min(incMinute, remainder);
                cTime = cTime.AddMinutes(addVal);
                remainder -= addVal;
                SetTimeUI(cTime);
                t++;
            }

            SetTimeUI(eTime);
        }

        private IEnumerator IE_Timebar(float startVal, float endVal, float duration)
        {
            WaitForEndOfFrame fWaiter = new WaitForEndOfFrame();
            float t = 0f;
            duration = Mathf.Max(duration, Time.fixedDeltaTime);
            SetTimebar(startVal);

            while (t < duration)
            {
                yield return fWaiter;
                t += Time.deltaTime;
                SetTimebar(Mathf.Lerp(startVal, endVal, t / duration));
            }

            SetTimebar(endVal);
        }

        private void SetStaminaUI(float val)
        {
            // Stamina is on a 0 to 100 scale: 45.9 fills 0.459 of the bar and shows "45%" because
            // the text truncates.
            staminaBar.fillAmount = Mathf.Clamp01(val / 100);
            staminaTxt.text = $"{(int)val}%";
        }

        private void SetMoodUI(float val)
        {
            // Mood fills relative to the configured maximum, without clamping.
            moodBar.fillAmount = val / GameplaySettings.MoodSettings.MAX;
        }

        private void SetTimeUI(DateTime time)
        {
            timeTxt.text = TimeManager.GetDisplayTime(time);
            ampmTxt.text = TimeManager.GetDisplayAMPM(time);
        }

        private void SetTimebar(float val)
        {
            Color c = timeBar.color;

            // The colour comes from the player canvas's smart watch timebar. If that lookup
            // throws, the bar keeps its current colour and only the fill changes.
            try
            {
                c = PersistentObject<CanvasPlayer>.GetActiveObject().smartWatchUI.timebar.GetInterpolatedColor(val);
            }
            catch { }

            timeBar.fillAmount = val;
            timeBar.color = c;
        }
    }
}
