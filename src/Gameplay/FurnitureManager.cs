/*
 * Shows the apartment's furniture to match the save data and writes changes back into it. Awake
 * gathers every Furniture child, including inactive ones. Start waits a frame, hides them all,
 * then shows the saved level of each category, either at once or, after a move-in, one piece at a
 * time with effects once the screen fader is gone. Purchases go through RegisterBoughtFurniture,
 * which batches them and equips them with effects after dim overlays close. Each equip writes the
 * shown levels into the matching save slots.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Grammarian.Gameplay
{
    public class FurnitureManager : MonoBehaviour
    {
        /// <summary>
        /// Static flag; when it is true at Start, the saved furniture is revealed one piece at a
        /// time, and Start sets it back to false afterwards.
        /// </summary>
        public static bool JustMoveIn = false;

        public FurnitureAssets furnitureAssets;
        public AudioReferer appearSound = null;
        //private variables
        private List<Furniture> m_furnitures;
        /// <summary>
        /// Delay in seconds between pieces appearing, so five pieces take about half a second in
        /// total.
        /// </summary>
        private const float M_POPDURATION = 0.1f;
        //bought furnitures
        private List<Furniture> m_boughtFurnitures;

        private void Awake()
        {
            m_furnitures = new List<Furniture>(this.GetComponentsInChildren<Furniture>(true));
        }

        IEnumerator Start()
        {
            var frameWaiter = new WaitForEndOfFrame();
            yield return frameWaiter;
            if (JustMoveIn)
            {
                var popWaiter = new WaitForSeconds(M_POPDURATION);
                UnequipFurnitures();
                // Pieces are revealed only after the canvas fader has deactivated, checked once
                // per frame, so the entrance is visible.
                while (UI.CanvasFader.Instance != null && UI.CanvasFader.Instance.gameObject.activeInHierarchy)
                {
                    yield return frameWaiter;
                }
                for (int i = 0; i < SavegameManager.Instance.data.furnitureData.slotData.Count; i++)
                {
                    EquipFurniture(SavegameManager.Instance.data.furnitureData.slotData[i].category, SavegameManager.Instance.data.furnitureData.slotData[i].level, true);
                    // Checked for each piece, so if the flag is cleared elsewhere during a wait,
                    // the remaining pieces appear without delay.
                    if (JustMoveIn)
                    {
                        yield return popWaiter;
                    }
                }
                JustMoveIn = false;
            }
            else
            {
                UnequipFurnitures();
                for (int i = 0; i < SavegameManager.Instance.data.furnitureData.slotData.Count; i++)
                {
                    EquipFurniture(SavegameManager.Instance.data.furnitureData.slotData[i].category, SavegameManager.Instance.data.furnitureData.slotData[i].level);
                }
            }
        }

        private void UnequipFurnitures()
        {
            foreach(var furniture in m_furnitures)
            {
                furniture.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Switches on the pieces of the category whose level equals targetLevel and switches off
        /// the rest. A level with no matching piece leaves the whole category hidden. With
        /// spawnParticle set, each shown piece replays its entrance and the appear sound plays. The
        /// save slots are then refreshed from what is active.
        /// </summary>
        public void EquipFurniture(Furniture.Category category, int targetLevel, bool spawnParticle = false)
        {
            //find to get all furnitures from given category
            var furnitureInCategory = m_furnitures.FindAll(x => x.category == category);
            //display
            foreach(var furniture in furnitureInCategory)
            {
                furniture.gameObject.SetActive(furniture.level == targetLevel);
                if (spawnParticle && furniture.level == targetLevel)
                {
                    // Effects and sound play for the object shown.
                    furniture.PlaySpawn();
                    appearSound?.Play();
                }
            }
            //update save data
            UpdateSaveData();
        }

        private void UpdateSaveData()
        {
            // Only active pieces are written, so a hidden category keeps its previous saved level.
            var activeFurnitures = m_furnitures.FindAll(x => x.gameObject.activeInHierarchy);
            foreach (var furniture in activeFurnitures)
            {
                // A category without an existing slot is skipped; no slot is created here.
                int index = SavegameManager.Instance.data.furnitureData.slotData.FindIndex(x => x.category == furniture.category);
                if (index >= 0)
                {
                    var slotdata = SavegameManager.Instance.data.furnitureData.slotData[index];
                    slotdata.level = furniture.level;
                    SavegameManager.Instance.data.furnitureData.slotData[index] = slotdata;
                }
            }
        }

        public void ApplyFurnitureEffects()
        {
            // Each active piece applies its effect once per call, and the returned bools are
            // ignored.
            var activeFurnitures = m_furnitures.FindAll(x => x.gameObject.activeInHierarchy);
            foreach(var furniture in activeFurnitures)
            {
                furniture.ApplyEffect();
            }
        }

        public void RegisterBoughtFurniture(Furniture furniture)
        {
            // The first purchase of a batch creates the list and starts the coroutine. Later
            // purchases made while it runs are appended and picked up by the same pass. Once the
            // coroutine empties the list, the next purchase starts a new batch.
            if (m_boughtFurnitures == null || m_boughtFurnitures.Count <= 0)
            {
                m_boughtFurnitures = new List<Furniture> { furniture };
                StartCoroutine(IE_BuyFurniture());
            }
            else
            {
                m_boughtFurnitures.Add(furniture);
            }
        }

        private IEnumerator IE_BuyFurniture()
        {
            var frameWaiter = new WaitForEndOfFrame();
            var popWaiter = new WaitForSeconds(M_POPDURATION);
            //wait for UI to be on screen
            while (UI.UIDim.ActiveObjects != null && UI.UIDim.ActiveObjects.Count > 0)
            {
                // Equipping waits, rechecking each frame, while any UIDim object is active.
                yield return frameWaiter;
            }
            // Walked by index, so a purchase made during a wait is equipped in its turn.
            for (int i = 0; i < m_boughtFurnitures.Count; i++)
            {
                // The delay comes before each piece, so even the first one appears 0.1 s after the
                // dim clears.
                yield return popWaiter;
                EquipFurniture(m_boughtFurnitures[i].category, m_boughtFurnitures[i].level, true);
            }
            //clear list after
            m_boughtFurnitures = new List<Furniture>();
        }
    }
}
