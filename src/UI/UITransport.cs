/*
 * Builds the transport list for the current apartment. Initialize replaces all TransportItem
 * children with one item per asset entry, locks the ones the apartment does not yet qualify for,
 * selects the first unlocked one and points the work button at the apartment. Select keeps the
 * labels and the items' highlight in step with SelectedItem.
 */
using Grammarian.Gameplay;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class UITransport : MonoBehaviour
    {
        public TransportAssets assets;
        public TransportItem itemPrefab;
        public RectTransform itemParent;
        public Button workButton;
        public TMP_Text selectedTransportTxt;
        public TMP_Text selectedPriceTxt;

        public TransportItem SelectedItem { get; private set; }

        private List<TransportItem> m_items;

        public void Initialize()
        {
            CanvasApartment apartment = FindObjectOfType<CanvasApartment>();

            // Without a CanvasApartment in the scene, the list is left untouched.
            if (apartment == null)
            {
                return;
            }

            // Inactive children are included so earlier items are removed too.
            TransportItem[] children = itemParent.GetComponentsInChildren<TransportItem>(true);

            for (int i = children.Length - 1; i >= 0; i--)
            {
                Destroy(children[i].gameObject);
            }

            m_items = new List<TransportItem>();

            foreach (TransportAssets.Data data in assets.data)
            {
                TransportItem item = Instantiate(itemPrefab, itemParent);
                item.Initialize(data);

                // An item unlocks when the apartment ID reaches the entry's minimum: apartment 2
                // unlocks minimum 2 but not 3.
                if (apartment.apartmentID >= data.minApartment)
                {
                    item.Unlock();
                }
                else
                {
                    item.Lock();
                }

                m_items.Add(item);
            }

            Select(m_items.Find(x => x.IsUnlocked));

            // Clearing first keeps repeated Initialize calls from stacking GoToWork listeners.
            workButton.onClick.RemoveAllListeners();
            workButton.onClick.AddListener(() => apartment.GoToWork());
        }

        public void Select(TransportItem item)
        {
            SelectedItem = item;
            selectedTransportTxt.text = item.Data.name;
            selectedPriceTxt.text = item.Data.cost > 0 ? $"{item.Data.cost}" : "Free";

            // Only the chosen item is highlighted; every other item is unselected.
            foreach (TransportItem i in m_items)
            {
                if (i == SelectedItem)
                {
                    i.Select();
                }
                else
                {
                    i.Unselect();
                }
            }
        }
    }
}
