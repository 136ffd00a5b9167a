/*
 * Deactivates its own GameObject duration seconds after each enable; stopping any pending
 * coroutine first means re-enabling restarts the countdown rather than running two.
 */
using System.Collections;
using UnityEngine;

namespace Grammarian
{
    public class DeactivateTimer : MonoBehaviour
    {
        public float duration;

        Coroutine m_coDeactivate;

        private void OnEnable()
        {
            if (m_coDeactivate != null)
                StopCoroutine(m_coDeactivate);

            m_coDeactivate = StartCoroutine(IEDeactivate());
        }

        IEnumerator IEDeactivate()
        {
            yield return new WaitForSeconds(duration);
            gameObject.SetActive(false);
        }
    }
}
