/*
 * Flies pooled UI particles from one world point to another. Each particle is returned to the pool
 * by deactivating it when its flight ends.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Grammarian.Battle.UI
{
	public class ParticleSpawner : MonoBehaviour
	{
		[SerializeField] private RectTransform m_particlePrefab;
		[SerializeField] private float m_tweenSpeed;
		private List<RectTransform> m_particles;

		/// <summary>
		/// Half the prefab's width.
		/// </summary>
		public float ParticleWidth => m_particlePrefab.rect.width * 0.5f;



		public Tween Spawn(Vector3 startPosition, Vector3 endPosition, TweenCallback onComplete = null)
		{
			var tParticle = GrabParticle();
			tParticle.position = startPosition;
			tParticle.gameObject.SetActive(true);

			if (onComplete == null)
			{
				onComplete = delegate
				{
					tParticle.gameObject.SetActive(false);
				};
			}
            else
			{
				// The deactivation is appended to the caller's callback, so both run when the
				// flight ends.
				onComplete += delegate
				{
					tParticle.gameObject.SetActive(false);
				};
			}

			// m_tweenSpeed acts as a speed: 200 units at speed 100 take 2
			// seconds. It is floored to one fixed step so zero never divides.
			var speed = Mathf.Max(m_tweenSpeed, Time.fixedDeltaTime);
			var distance = Vector3.Distance(endPosition, startPosition);

			return tParticle
				.DOMove(endPosition, distance / speed)
				.SetEase(Ease.InOutBack)
				.OnComplete(onComplete);
		}
		/// <summary>
		/// Reuses the first particle that is inactive in the hierarchy. If none is free, a new
		/// child is instantiated and added to the pool, which only grows.
		/// </summary>
		private RectTransform GrabParticle()
		{
			if (m_particles == null)
				m_particles = new List<RectTransform>();

			RectTransform retVal = m_particles.Find(x => x.gameObject.activeInHierarchy == false);
			if (retVal == null)
			{
				retVal = Instantiate(m_particlePrefab, this.transform);
				m_particles.Add(retVal);
			}

			return retVal;
		}
	}
}
