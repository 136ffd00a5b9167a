/*
 * Keeps one instance of T alive across scene loads. The first enabled instance claims a static
 * slot, which is separate for each T, and is marked DontDestroyOnLoad; later instances on other
 * GameObjects destroy themselves.
 */
using UnityEngine;

namespace Grammarian
{
    public class PersistentObject<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T m_currentObject;

        public static T GetActiveObject()
        {
            if (m_currentObject != null)
                return m_currentObject;

            // With no claimed instance, falls back to a scene search and caches any hit; null is
            // returned when none exists.
            T found = FindObjectOfType<T>();
            if (found != null)
                m_currentObject = found;
            
            return found;
        }

        protected virtual void OnEnable()
        {
            if (m_currentObject == null || m_currentObject.gameObject == gameObject)
            {
                m_currentObject = GetComponent<T>();
                DontDestroyOnLoad(gameObject);
            }
            else if (m_currentObject.gameObject != gameObject)
            {
                try { Destroy(gameObject); }
                catch { }
            }
        }

        protected virtual void OnDisable()
        {
        }

        protected bool IsCurrentObject()
        {
            try { return m_currentObject == this; }
            catch { }
            return false;
        }
    }
}
