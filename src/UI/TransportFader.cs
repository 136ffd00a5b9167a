/*
 * Plays the travel transition between scenes. It shows the chosen transport's icon and animates
 * stamina, mood and clock from the player's current values to the trip's results. Then it commits
 * those results to the player and the savegame, loads the current stage's scene, plays an out
 * animation and destroys itself. IE_Transport drives the sequence and starts three helper
 * coroutines that animate the bars and clock for loopDuration. The transport's name string selects
 * the icon and the looping sound.
 */
using Grammarian.Gameplay;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class TransportFader : MonoBehaviour
    {
        public RectTransform walkIcon;
        public RectTransform bikeIcon;
        public RectTransform busIcon;
        public RectTransform trainIcon;
        public RectTransform carIcon;
        public RectTransform copterIcon;
        public RectTransform teleporterIcon;
        
        public TMP_Text timeTxt;
        public TMP_Text staminaTxt;
        public Image staminabar;
        public Image moodbar;

        public float inDuration;
        public float loopDuration;
        public float outDuration;

        [Header("Sound")]
        public AudioReferer loadingInSound;
        public AudioReferer loadingOutSound;

        [Header("Transport Sounds")]
        public AudioReferer walkSound;
        public AudioReferer bikeSound;
        public AudioReferer busSound;
        public AudioReferer trainSound;
        public AudioReferer carSound;
        public AudioReferer copterSound;
        public AudioReferer teleportSound; 

        private Coroutine m_transportCoroutine; 
        private Coroutine m_staminaCoroutine;
        private Coroutine m_moodCoroutine;
        private Coroutine m_timeCoroutine;

        public void Show(TransportAssets.Data data)
        {
            // The fader must outlive the LoadScene call in the middle of its own sequence.
            DontDestroyOnLoad(gameObject);
            gameObject.SetActive(true);
            if(m_transportCoroutine != null)
            {
                StopCoroutine(m_transportCoroutine);
            }

            if(m_staminaCoroutine != null || m_moodCoroutine != null || m_timeCoroutine != null)
            {
                StopCoroutine(m_staminaCoroutine);
                StopCoroutine(m_moodCoroutine);
                StopCoroutine(m_timeCoroutine);
            }
            // The sequence reads the player through PersistentObject, so a PlayerManager and a
            // TimeManager must be active when it starts.
            m_transportCoroutine = StartCoroutine(IE_Transport(data));
        }

        private IEnumerator IE_Transport(TransportAssets.Data data)
        {
            Animator animator = GetComponent<Animator>();

            var player = PersistentObject<PlayerManager>.GetActiveObject();
            // Targets are clamped, so stamina 90 with a trip gain of 20 shows 100. Mood is capped
            // at MoodSettings.MAX.
            float targetStamina = Mathf.Clamp(player.stamina + data.stamina, 0, 100);
            float targetMood = Mathf.Clamp(player.mood + data.mood, 0, GameplaySettings.MoodSettings.MAX);

            SetIcon(data.name);
            // During the in animation, the bars and clock show the starting values.
            staminabar.fillAmount = player.stamina / 100;
            staminaTxt.text = $"{(int)player.stamina}%";
            moodbar.fillAmount = player.mood / GameplaySettings.MoodSettings.MAX;
            timeTxt.text = TimeManager.GetDisplayTime(PersistentObject<TimeManager>.GetActiveObject().Time);

            loadingInSound?.PersistentPlay();

            yield return new WaitForSeconds(inDuration);

            animator.Play("fader transport loop");

            // The three helpers run in parallel with the wait below. Each animates over the same
            // loopDuration.
            m_staminaCoroutine = StartCoroutine(IE_Stamina(targetStamina, loopDuration));
            m_moodCoroutine = StartCoroutine(IE_Mood(targetMood, loopDuration));
            m_timeCoroutine = StartCoroutine(IE_Time(data.arrivalTime, loopDuration));

            PlaySoundLoop(data.name);

            yield return new WaitForSeconds(loopDuration);

            // The final values are written outright, so the display ends exactly on the targets
            // however the helpers' last frame lands.
            staminabar.fillAmount = targetStamina / 100;
            staminaTxt.text = $"{(int)targetStamina}%";
            moodbar.fillAmount = targetMood / GameplaySettings.MoodSettings.MAX;
            timeTxt.text = TimeManager.GetDisplayTime(TimeManager.ParseTime(data.arrivalTime));

            StopSoundLoop(data.name);

            // Stamina, mood, money and arrival time are stored about a second before the scene
            // loads.
            UpdateSaveGame(data);

            yield return new WaitForSeconds(1f);

            LoadScene();

            yield return new WaitForSeconds(1);

            loadingOutSound?.PersistentPlay();

            animator.Play("fader transport out");

            yield return new WaitForSeconds(outDuration);

            // Because of DontDestroyOnLoad, the fader would otherwise persist in every later
            // scene.
            Destroy(this.gameObject);
        }

        private void PlaySoundLoop(string transportName)
        {
            // A name not listed plays no loop sound. These strings must match the ones in SetIcon
            // and StopSoundLoop exactly.
            switch (transportName)
            {
                case "Power Walk":
                    walkSound?.PersistentPlay();
                    break;
                case "Rental Bike":
                    bikeSound?.PersistentPlay();
                    break;
                case "Bus":
                    busSound?.PersistentPlay();
                    break;
                case "Subway Train":
                    trainSound?.PersistentPlay();
                    break;
                case "Hover Car":
                    carSound?.PersistentPlay();
                    break;
                case "Oversized Drone":
                    copterSound?.PersistentPlay();
                    break;
                case "Teleporter":
                    teleportSound?.PersistentPlay();
                    break;
            }
        }

        private void StopSoundLoop(string transportName)
        {
            switch (transportName)
            {
                case "Power Walk":
                    walkSound?.Stop();
                    break;
                case "Rental Bike":
                    bikeSound?.Stop();
                    break;
                case "Bus":
                    busSound?.Stop();
                    break;
                case "Subway Train":
                    trainSound?.Stop();
                    break;
                case "Hover Car":
                    carSound?.Stop();
                    break;
                case "Oversized Drone":
                    copterSound?.Stop();
                    break;
                case "Teleporter":
                    teleportSound?.Stop();
                    break;
            }
        }

        private void SetIcon(string transportName)
        {
            // A known name activates exactly one icon. An unknown name hides them all.
            walkIcon.gameObject.SetActive(transportName == "Power Walk");
            bikeIcon.gameObject.SetActive(transportName == "Rental Bike");
            busIcon.gameObject.SetActive(transportName == "Bus");
            trainIcon.gameObject.SetActive(transportName == "Subway Train");
            carIcon.gameObject.SetActive(transportName == "Hover Car");
            copterIcon.gameObject.SetActive(transportName == "Oversized Drone");
            teleporterIcon.gameObject.SetActive(transportName == "Teleporter");
        }

        private IEnumerator IE_Stamina(float targetStamina, float duration)
        {
            var player = PersistentObject<PlayerManager>.GetActiveObject();
            var frameWaiter = new WaitForEndOfFrame();
            float sVal = player.stamina;
            float eVal = targetStamina;
            float t = 0;
            SetStaminaUI(sVal);
            while(t < 1)
            {
                yield return frameWaiter;
                // t grows by the fraction of the duration that passed each frame. With a 2s
                // duration at 60 frames per second, the bar fills in about 120 frames. Lerp clamps
                // t, so the last step never overshoots.
                t += Time.deltaTime / duration;
                SetStaminaUI(Mathf.Lerp(sVal, eVal, t));
            }
            // The value is set once more so it ends exactly on the target.
            SetStaminaUI(eVal);
        }

        private IEnumerator IE_Mood(float targetMood, float duration)
        {
            var player = PersistentObject<PlayerManager>.GetActiveObject();
            var frameWaiter = new WaitForEndOfFrame();
            float sVal = player.mood;
            float eVal = targetMood;
            float t = 0;
            SetMoodUI(sVal);
            while (t < 1)
            {
                yield return frameWaiter;
                t += Time.deltaTime / duration;
                SetMoodUI(Mathf.Lerp(sVal, eVal, t));
            }
            SetMoodUI(eVal);
        }

        private IEnumerator IE_Time(string targetTime, float duration)
        {
            // The clock advances in 10 equal jumps spaced duration / 10 apart instead of changing
            // every frame.
            int tick = 10;
            var tickWaiter = new WaitForSeconds(duration / tick);

            var time = PersistentObject<TimeManager>.GetActiveObject();

            System.DateTime cTime = TimeManager.ParseTime(time.time);
            System.DateTime eTime = TimeManager.ParseTime(targetTime);
            System.TimeSpan dif = eTime.Subtract(cTime);
            // The step is truncated to whole minutes. From 08:00 to 09:05 (65 minutes), each tick
            // adds 6, reaching 09:00 after 10 ticks. The final SetTimeUI then shows 09:05.
            int incMinute = (int)((float)dif.TotalMinutes / tick);
            int remainder = (int)dif.TotalMinutes;
            int t = 0;
            SetTimeUI(cTime);
            while (t < tick)
            {
                yield return tickWaiter;
                // remainder caps each step so the running total never goes past the difference.
                int addVal = Mathf.Min(incMinute, remainder);
                cTime = cTime.AddMinutes(addVal);
                remainder -= addVal;
                SetTimeUI(cTime);
                t++;
            }
            SetTimeUI(eTime);
        }

        private void SetStaminaUI(float value)
        {
            staminabar.fillAmount = value / 100;
            staminaTxt.text = $"{(int)value}%";
        }

        private void SetMoodUI(float value)
        {
            moodbar.fillAmount = value / GameplaySettings.MoodSettings.MAX;
        }

        private void SetTimeUI(System.DateTime value)
        {
            timeTxt.text = TimeManager.GetDisplayTime(value);
        }

        private void UpdateSaveGame(TransportAssets.Data data)
        {
            var player = PersistentObject<PlayerManager>.GetActiveObject();
            player.AddStamina(data.stamina, false);
            player.AddMood(data.mood);
            // The trip's cost is taken from the savegame money by adding its negative.
            SavegameManager.Instance.AddMoney(-data.cost);

            // The parsed arrival time is stored on CanvasGameplay's static field for code that
            // runs after the scene change.
            CanvasGameplay.TransportArrival = TimeManager.ParseTime(data.arrivalTime);
        }

        private void LoadScene()
        {
            string sceneName = OfficeSettings.Instance.GetSceneName(SavegameManager.Instance.data.currentStage);
            // With an empty scene name no load happens, but the sequence still plays out and
            // destroys the fader.
            if (!string.IsNullOrEmpty(sceneName))
            {
                SceneManager.LoadScene(sceneName);
            }
        }
    }
}
