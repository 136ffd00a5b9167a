/*
 * Base for usable items: subclasses override ApplyEffects to return true only when an effect took
 * place, and a UI click is forwarded to OnClick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Grammarian.Gameplay {
public class Inventory : MonoBehaviour, IPointerClickHandler {
    public string invName;
    public int price;
    public RectTransform selectionObj;
    [TextArea] public string effects;
    [TextArea] public string description;
    public AudioReferer useItemSound;

    /// <summary>
    /// Being a property, OnClick is not serialized, so it must be assigned from code before clicks
    /// do anything.
    /// </summary>
    public ClickEvent OnClick { get; set; }

    [Serializable] public class ClickEvent : UnityEvent {}


    public virtual bool ApplyEffects() { return false; }



    public void OnPointerClick(PointerEventData eventData) {
        OnClick?.Invoke();
    }
}
}
