/*
 * Shows the saved inventory as a fixed row of capacity slots, with a details panel for the chosen
 * item and a button that uses it. Initialize rebuilds the slots from the item names in
 * SavegameManager. Clicks go through Select, which fills the details and moves the selection
 * marker. UseSelectedInventory applies the item, shifts the remaining items forward and writes
 * their names back to the save data. Show and Close pause and restore the active TimeManager
 * through the shared m_timeState, so they are meant to be called in pairs.
 */
using UnityEngine;
using System;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using Grammarian.Gameplay;

namespace Grammarian.UI
{
  public class UIInventory : MonoBehaviour
  {
    public InventoryAssets assets;
    public CanvasTutorial tutorialPrefab;
    public RectTransform itemParent;
    public RectTransform detailsParent;
    public Image detailsIcon;
    public TMP_Text detailsTitle;
    public TMP_Text detailsDescription;
    public TMP_Text detailsEffect;
    public Button useButton;

    /// <summary>
    /// Number of slots PopulateItems builds; saved names beyond this count are not shown.
    /// </summary>
    public int capacity = 4;

    public Inventory SelectedInventory { get; private set; }
    /// <summary>
    /// One entry per slot in display order. It stays null until Initialize runs, which
    /// HasStaminaInventory and HasMoodInventory check so they can build the slots lazily.
    /// </summary>
    private List<Inventory> m_inventories = null;
    /// <summary>
    /// Holds the TimeManager's enabled state from when the window opened, so Close can restore it.
    /// </summary>
    private bool m_timeState = false;
    public bool IsFull {
        get {
            // Counts the items as saved now, so with capacity 4 and saved items ["A","B"] this is
            // false; items the shop or a gift added since the slots were built count too.
            return SavegameManager.Instance.data.inventories.Count >= capacity;
        }
    }
    /// <summary>
    /// Slots whose invName equals this count as empty: they can't be selected, aren't saved, and
    /// show placeholder text.
    /// </summary>
    private const string M_EMPTYNAME = "Empty";

    public void Show()
    {
      SetTime(false);
      gameObject.SetActive(true);
      // The bag tutorial is spawned as its own object and destroys itself when done; while it is
      // open, Close refuses to hide the window.
      if (CanvasTutorial.HasTutorial(CanvasTutorial.Type.Bag)) {
        var prefab = Instantiate(tutorialPrefab);
        prefab.Play(CanvasTutorial.Type.Bag);
        prefab.AutoDestroy = true;
      }
    }

    public void Close() {
      // Returning here also leaves time paused until a later Close succeeds.
      if (CanvasTutorial.IsOpened) { return; }
      SetTime(true);
      gameObject.SetActive(false);
    }

    public void Initialize() {
      PopulateItems();
    }

    private void PopulateItems()
    {
      var invNames = new List<string>();
      m_inventories = new List<Inventory>();
      // Only the first capacity saved names are used; with capacity 4 and six saved names, the
      // last two are not shown.
      int count = Mathf.Min(SavegameManager.Instance.data.inventories.Count, capacity);
      for (int i = 0; i < count; i++)
      {
        invNames.Add(SavegameManager.Instance.data.inventories[i]);
      }

      //destroy container content
      var allChildren = itemParent.GetComponentsInChildren<Inventory>(true);
      // Old slots, including inactive ones, are gathered before any new ones are made, so the
      // freshly instantiated slots are not destroyed.
      for (int i = allChildren.Length - 1; i >= 0; i--)
      {
        Destroy(allChildren[i].gameObject);
      }

      for (int i = 0; i < capacity; i++)
      {
        Inventory inv = null;
        if (i < invNames.Count)
        {
          // A saved name with no matching prefab leaves inv null and becomes an empty slot; with
          // capacity 4 and saved ["A","X"] where only A exists, the slots read A, Empty, Empty,
          // Empty.
          inv = assets.inventories.Find(x => x.invName == invNames[i]);
        }

        if (inv != null)
        {
          inv = InstantiateInventory(inv);
        }
        else
        {
          inv = InstantiateInventory(assets.emptyInventory);
        }

        m_inventories.Add(inv);
      }

      // An empty slot can't be selected, so only its details are shown and no selection is made.
      if (m_inventories[0].invName == M_EMPTYNAME)
      {
        RefreshDetails(m_inventories[0]);
      }
      else
      {
        Select(m_inventories[0]);
      }
    }

    private Inventory InstantiateInventory(Inventory invPrefab)
    {
      // OnClick is replaced with a fresh event, so its only listener selects this exact instance.
      var inv = Instantiate(invPrefab, itemParent);
      inv.OnClick = new Inventory.ClickEvent();
      inv.OnClick.AddListener(() => Select(inv));
      return inv;
    }

    public void Select(Inventory inventory) {
      if (inventory == null || inventory.invName == M_EMPTYNAME) { return; }

      SelectedInventory = inventory;
      RefreshDetails(inventory);
      RefreshSelectable();
    }

    private void RefreshDetails(Inventory inventory)
    {
      // Copies sprite and color from the slot's own Image, so every slot prefab needs an Image
      // component.
      var image = inventory.GetComponent<Image>();
      detailsIcon.sprite = image.sprite;
      detailsIcon.color = image.color;
      detailsTitle.text = inventory.invName == M_EMPTYNAME ? "You don't have any item" : inventory.invName;
      detailsDescription.text = inventory.invName == M_EMPTYNAME ? "" : "Consumable";
      detailsEffect.text = inventory.effects;
      detailsParent.gameObject.SetActive(true);
      useButton.interactable = (inventory.invName != M_EMPTYNAME);
    }

    private void RefreshSelectable()
    {
      foreach (var item in m_inventories)
      {
        // Only the selected slot's marker is shown; with nothing selected, every marker is hidden.
        item.selectionObj.gameObject.SetActive(SelectedInventory != null && item == SelectedInventory);
      }
    }

    /// <summary>
    /// Applies the item's effects; only if they applied is it removed from the list and an empty
    /// slot appended at the end so the list stays at capacity and the remaining items shift forward.
    /// </summary>
    public void UseSelectedInventory() {
      if (SelectedInventory == null || SelectedInventory.invName == M_EMPTYNAME) { return; }
      
      if (!SelectedInventory.ApplyEffects()) { return; }
      // The item is removed before Destroy, so the list never holds a destroyed object, and the
      // appended empty slot keeps the count at capacity: A,B,Empty,Empty becomes
      // B,Empty,Empty,Empty.
      m_inventories.Remove(SelectedInventory);
      SelectedInventory.useItemSound?.Play();
      if (SelectedInventory is InvMagnifier) { ShowMagnifierReminder(); }
      m_inventories.Add(InstantiateInventory(assets.emptyInventory));
      Destroy(SelectedInventory.gameObject);
      SelectedInventory = null;

      // After use, the front slot is shown, and it is selected if it holds an item.
      if (m_inventories[0].invName == M_EMPTYNAME)
      {
        RefreshDetails(m_inventories[0]);
      }
      else
      {
        Select(m_inventories[0]);
      }

      UpdateSaveData();
    }

    /// <summary>
    /// Writes only the non-empty slot names, in slot order; B,Empty,Empty,Empty saves ["B"].
    /// </summary>
    private void UpdateSaveData() {
      List<string> inventories = new List<string>();
      foreach (var item in m_inventories)
      {
        if (item.invName != M_EMPTYNAME)
        {
          inventories.Add(item.invName);
        }
      }
      SavegameManager.Instance.data.inventories = inventories;
    }

    /// <summary>
    /// Disabling saves the previous state and enabling restores it, so a TimeManager that was
    /// already off before opening stays off after closing; with no active TimeManager, nothing
    /// happens.
    /// </summary>
    private void SetTime(bool enable) {
      var timeManager = TimeManager.GetActiveObject();
      if (timeManager != null) {
        if (!enable) {
          m_timeState = timeManager.enabled;
          timeManager.enabled = false;
        }
        else {
          timeManager.enabled = m_timeState;
        }
      }
    }

    /// <summary>
    /// Builds the slots first if Initialize has not run, then looks for an InvStamina slot.
    /// </summary>
    public bool HasStaminaInventory() {
      if (m_inventories == null) { Initialize(); }
      return m_inventories.FindIndex(x => x is InvStamina) >= 0;
    }
    public bool HasMoodInventory() {
      if (m_inventories == null) { Initialize(); }
      return m_inventories.FindIndex(x => x is InvMood) >= 0;
    }

    /// <summary>
    /// Shows the first-hint reminder only once (the useHint save flag blocks repeats), only outside
    /// battle, only while a CanvasGameplay exists, and only if no reminder window is already open.
    /// </summary>
    private void ShowMagnifierReminder() {
      // Any exception here is caught and ignored, so UseSelectedInventory still appends the empty
      // slot and saves.
      try
      {
        var battleManager = FindObjectOfType<Battle.Gameplay.BattleManager>();
        if (battleManager != null) { return;}

        var canvasPlayer = CanvasPlayer.GetActiveObject();
        var gameplayCanvas = FindObjectOfType<CanvasGameplay>();
        if (gameplayCanvas != null 
          && !SavegameManager.Instance.data.reminderTriggers.useHint
          && !canvasPlayer.reminderWindow.gameObject.activeInHierarchy)
        {
          canvasPlayer.reminderWindow.Show(ReminderAssets.Instance.whenFirstUseHint);
          SavegameManager.Instance.data.reminderTriggers.useHint = true;
        }
      }
      catch (Exception)
      {
        
      }
    }
  }
}
