/*
 * Base component for a piece of apartment furniture, with serialized fields for its category,
 * level, price and text. Awake gathers the child tween animations and purchase particles. Start
 * completes every tween so the piece shows in its final pose, and PlaySpawn later replays those
 * tweens from the start and plays the particles. ApplyEffect returns false here and is overridden
 * by subclasses that grant a game effect.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Sirenix.OdinInspector;

namespace Grammarian.Gameplay
{
    public class Furniture : MonoBehaviour
    {
        /// <summary>
        /// Together with level, a category picks a furniture variant; the manager shows only the
        /// pieces of a category whose level matches the chosen one.
        /// </summary>
        public enum Category
        {
            Bed,
            Fridge,
            Cooker,
            CoffeMaker,
            TableSet,
            TV,
            Plants,
            Paintings
        }

        //serialize fields
        public Category category;
        public int level;
        public int minApartment;
        public Sprite icon;
        public string displayName;
        public int price;
        [TextArea] public string effects;
        [TextArea] public string description;
        //consts
        protected const string M_PARTICLENAME = "Particle Furniture Buy";
        //private variables
        protected List<DOTweenAnimation> m_animations;
        protected List<ParticleSystem> m_spawnParticles;

        /// <summary>
        /// Builds Odin inspector choices from the apartment settings, labelled by display name and
        /// valued by position: the first apartment maps to 0, the second to 1, and so on.
        /// </summary>
        private ValueDropdownList<int> DropdownVal
        {
            get
            {
                var list = new ValueDropdownList<int>();
                foreach (var apartment in ApartmentSettings.Instance.data)
                {
                    list.Add(apartment.displayName, list.Count);
                }
                return list;
            }
        }

        protected virtual void Awake()
        {
            // The true argument includes inactive children, so tweens on hidden parts are
            // collected too.
            m_animations = new List<DOTweenAnimation>(this.GetComponentsInChildren<DOTweenAnimation>(true));
            m_spawnParticles = GetSpawnParticles();
        }

        protected virtual void Start()
        {
            foreach(var anim in m_animations)
            {
                // DOComplete jumps each tween to its end state, so pieces already present appear
                // without playing their entrance.
                anim.DOComplete();
            }
        }

        public virtual bool ApplyEffect()
        {
            return false;
        }

        protected List<ParticleSystem> GetSpawnParticles()
        {
            var listParticles = new List<ParticleSystem>(this.GetComponentsInChildren<ParticleSystem>(true));
            if (listParticles.Count >= 0)
            {
                return listParticles.FindAll(x => x.name.Contains(M_PARTICLENAME));
            }
            //default
            return new List<ParticleSystem>();
        }
        
        public void PlaySpawn()
        {
            //do animations
            foreach (var anim in m_animations)
            {
                // DORestart rewinds and replays each tween, giving the purchase entrance.
                anim.DORestart();
            }
            //do particles
            foreach (var particle in m_spawnParticles)
            {
                particle.Play();
            }
        }
    }
}
