/*
 * Plays an open sound and raises an enable event whenever this object is enabled, optionally after
 * a delay, and plays a close sound and raises a disable event when it is disabled. The sounds go
 * through a hidden AudioPlayer on a separate GameObject: Awake creates it, OnEnable keeps it in
 * this object's scene and OnDestroy removes it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Grammarian
{
    public class OpenCloseTrigger : MonoBehaviour
    {
        public float enableEventDelay = 0;
        public AudioReferer openSound;
        public AudioReferer closeSound;

        public UnityEvent onEnable;
        public UnityEvent onDisable;

        private Coroutine m_coroutine;
        private AudioPlayer m_audioPlayer;

        private IEnumerator IE_delayedEvent()
        {
            yield return new WaitForSeconds(enableEventDelay);
            {
                m_audioPlayer.audio = openSound;
                m_audioPlayer.Play();
                onEnable?.Invoke();
            }
        }

        private void Awake()
        {
            GameObject audioGObj = new GameObject(gameObject.name + "(Audio)");
            audioGObj.hideFlags = HideFlags.HideInHierarchy;
            m_audioPlayer = audioGObj.AddComponent<AudioPlayer>();
        }

        private void OnEnable()
        {
            // A new GameObject is created in the active scene, which may differ from this object's
            // scene.
            if (m_audioPlayer.gameObject.scene != gameObject.scene)
                SceneManager.MoveGameObjectToScene(m_audioPlayer.gameObject, gameObject.scene);

            if (enableEventDelay > 0)
                m_coroutine = StartCoroutine(IE_delayedEvent());
            else
            {
                m_audioPlayer.audio = openSound;
                m_audioPlayer.Play();
                onEnable?.Invoke();
            }
        }

        private void OnDisable()
        {
            // Stops a pending delayed open so it cannot fire after the object is disabled.
            if (m_coroutine != null)
                StopCoroutine(m_coroutine);
            m_audioPlayer.audio = closeSound;
            m_audioPlayer.Play();
            onDisable?.Invoke();
        }

        private void OnDestroy()
        {
            if (m_audioPlayer)
                Destroy(m_audioPlayer.gameObject);
        }
    }
}
