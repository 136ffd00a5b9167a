/*
 * Holds the apartment options and the clock settings in one ScriptableObject, loaded lazily from
 * Resources, and resolves which apartment the current save refers to.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using FightersAPI;
using FightersAPI.Inventory;

namespace Grammarian {
    public class ApartmentSettings : ScriptableObject {
        [Serializable]
        public struct Data {
            public string displayName;
            public string sceneName;
            public int cost;
            public int dailyRent;
        }

        static ApartmentSettings m_instance;

        public float tickInSecond;
        public int minutePerTick;
        public List<Data> data;

        /// <summary>
        /// Loads the asset named ApartmentSettings from a Resources folder on first access and
        /// caches it in m_instance.
        /// </summary>
        public static ApartmentSettings Instance {
            get {
                if (m_instance == null) {
                    m_instance = Resources.Load<ApartmentSettings> ("ApartmentSettings");
                }

                return m_instance;
            }
        }

        public Data GetData(int index) {
            // Out-of-range indices are clamped rather than rejected: with three entries, index 7
            // returns data[2] and index -1 returns data[0].
            index = Mathf.Clamp (index, 0, data.Count - 1);
            return data [index];
        }

        public GameplaySettings.TimeSettings GetTimeSettings(){
            return new GameplaySettings.TimeSettings {
                tickInSecond = tickInSecond,
                minutePerTick = minutePerTick
            };
        }
        
        public Data GetCurrentApartmentData()
        {
            // An apartment index outside the list, or a failed savegame lookup, is logged and
            // falls back to the first entry.
            try
            {
                return data[SavegameManager.Instance.data.apartmentIndex];
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return data[0];
            }
        }
    }
}
