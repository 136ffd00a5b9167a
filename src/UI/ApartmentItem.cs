/*
 * Shows one apartment entry in the apartment shop. Each time it is enabled it fills the name,
 * level text, daily rent and cost from the settings row at apartmentID. It then shows either the
 * rented marker or the move button, depending on whether that index matches the saved apartment
 * index. Start wires the move button to hand this item to the parent UIShopApartment.
 */
using UnityEngine;
using DG.Tweening;

namespace Grammarian.UI
{
    public class ApartmentItem : ShopItem
    {
        public int apartmentID;
        public TMPro.TMP_Text nameTxt;
        public TMPro.TMP_Text descTxt;
        public TMPro.TMP_Text rentTxt;
        public TMPro.TMP_Text costTxt;
        public UnityEngine.UI.Button moveButton;
        public RectTransform rentedObj;

        public override UIShop.ItemType ItemType => UIShop.ItemType.Apartment;
        public ApartmentSettings.Data Data => ApartmentSettings.Instance.GetData(apartmentID);

        /// <summary>
        /// Builds an inspector dropdown that pairs each settings entry's display name with its list
        /// position, so apartmentID holds an index into the settings data.
        /// </summary>
        Sirenix.OdinInspector.ValueDropdownList<int> DropdownVal
        {
            get
            {
                var dropDownList = new Sirenix.OdinInspector.ValueDropdownList<int>();
                var data = ApartmentSettings.Instance.data;
                for (int i = 0; i < data.Count; i++)
                {
                    dropDownList.Add(data[i].displayName, i);
                }
                return dropDownList;
            }
        }

        void Start()
        {
            UIShopApartment apartmentShop = GetComponentInParent<UIShopApartment>();
            // The parent shop is looked up once at Start and captured by the lambda, so the button
            // always reports to that same shop.
            moveButton.onClick.AddListener(() => apartmentShop.MoveApartment(this));

        }

        private void OnEnable()
        {
            RefreshUI();
        }

        void RefreshUI()
        {
            var curApartmentId = SavegameManager.Instance.data.apartmentIndex;
            var data = Data;
            nameTxt.text = data.displayName;
            // The level is shown one-based: apartmentID 0 reads "Level 1 Apartment".
            descTxt.text = "Level " + (apartmentID+1) + " Apartment";
            rentTxt.text = data.dailyRent.ToString();
            // Any cost of zero or below reads "Free" instead of a number.
            costTxt.text = data.cost > 0 ? data.cost.ToString() : "Free";

            // The marker and the button are exact opposites, so one apartment shows as rented and
            // every other one offers a move.
            rentedObj.gameObject.SetActive(apartmentID == curApartmentId);
            moveButton.gameObject.SetActive(!(apartmentID == curApartmentId));
        }

    }
}
