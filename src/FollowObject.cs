/*
 * Each frame, moves this object so its world position equals the followed transform's position
 * plus a fixed offset; the RectTransform is fetched once and cached.
 */
using UnityEngine;

namespace Grammarian
{
    public class FollowObject : MonoBehaviour
    {
        public Transform follow;
        public Vector3 offset;

        private RectTransform m_rect;
        public RectTransform RectTransform
        {
            get
            {
                if (m_rect == null)
                    m_rect = GetComponent<RectTransform>();

                return m_rect;
            }
        }

        private void Update()
        {
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            // With no target set, the object stays where it is.
            if (follow == null)
                return;

            transform.position = follow.position + offset;
        }
    }
}
