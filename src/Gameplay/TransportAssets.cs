/*
 * Asset listing transport options, each with its icon, cost, stamina and mood values, arrival time
 * and description.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Grammarian.UI;

namespace Grammarian.Gameplay {
public class TransportAssets : ScriptableObject {
    public List<Data> data;

    [System.Serializable]
    public struct Data {
        public string name;
        public Sprite icon;
        public int minApartment;
        public string arrivalTime;
        public float stamina;
        public float mood;
        public int cost;
        [TextArea]
        public string description;

        ValueDropdownList<int> DropdownVal { get {
            // Lists apartment display names for an Odin Inspector dropdown, each mapped to its
            // index in the ApartmentSettings data, since Count is read before each Add.
            ValueDropdownList<int> dropdown = new ValueDropdownList<int>();
            foreach(ApartmentSettings.Data item in ApartmentSettings.Instance.data) {
                dropdown.Add(item.displayName, dropdown.Count);
            }
            return dropdown;
        }}
    }
}
}
