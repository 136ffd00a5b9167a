/*
 * Shows one background from a list and hides the rest, choosing it by the position of an office
 * name among the office display names in OfficeSettings.
 */
using System.Collections.Generic;

using UnityEngine;

using Sirenix.OdinInspector;

namespace Grammarian.Battle.UI
{    
    public class BattleBackground : MonoBehaviour
    {
        [SerializeField] private string m_officeName = null;
        [SerializeField] private List<Transform> m_backgrounds = null;

        private void OnEnable()
        {
            SetBackground(m_officeName);
        }

        /// <summary>
        /// The n-th background belongs to the n-th office entry. A name that is not found gives
        /// index -1, which hides every background.
        /// </summary>
        public void SetBackground(string officeName)
        {
            int index = DropdownList.FindIndex(x => x.Value == officeName);

            for (int i = 0; i < m_backgrounds.Count; i++)
                m_backgrounds[i].gameObject.SetActive(i == index);     
        }

        /// <summary>
        /// A new list is built on each access, so it always matches the current office data.
        /// </summary>
        private ValueDropdownList<string> DropdownList
        {
            get
            {
                ValueDropdownList<string> list = new ValueDropdownList<string>();
                foreach (var data in OfficeSettings.Instance.officeData)
                    list.Add(data.displayName, data.displayName);

                return list;
            }
        }
    }
}
