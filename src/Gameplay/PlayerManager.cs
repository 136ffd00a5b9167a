/*
 * Holds the player's mood and stamina, optionally loaded from the save on enable, and applies
 * every change through clamped adders.
 */
using UnityEngine;

namespace Grammarian.Gameplay {
public class PlayerManager : PersistentObject<PlayerManager> {
    /// <summary>
    /// Costs are negated so they can be passed straight to AddStamina as decreases.
    /// </summary>
    public float SmallStaminaCost { get { return -GameplaySettings.Instance.stamina.smallCost; } }
    public float MediumStaminaCost { get { return -GameplaySettings.Instance.stamina.mediumCost; } }

    public bool useSaveData;
    [Range(0f, 5f)] public float mood;
    [Range(0f, 100f)] public float stamina;


    protected override void OnEnable() {
        base.OnEnable();

        if (useSaveData)
            LoadFromSavedata();

        // Stops the device screen from sleeping.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }


    public void LoadFromSavedata() {
        mood = SavegameManager.Instance.data.mood;
        stamina = SavegameManager.Instance.data.stamina;
    }


    public void ReduceSmallStamina() { AddStamina(SmallStaminaCost); }
    public void ReduceMediumStamina() { AddStamina(MediumStaminaCost); }


    public void AddStamina(float value, bool applyMoodModifier = false) {
        // With the modifier, the change is scaled by a mood-based factor; the Reduce methods skip
        // it, so their cost matches the Has checks.
        float modifier = applyMoodModifier? GameplaySettings.Instance.mood.GetStaminaModifier(mood) : 1f;

        stamina = Mathf.Clamp(stamina + value*modifier, 0, 100);
    }


    private void PlaySound(AudioReferer audioReferer) {
        if (audioReferer && audioReferer.Control) {
            audioReferer.PersistentPlay();
        }
    }


    public void AddMood(float value) {
        mood = Mathf.Clamp(mood + value, 0, GameplaySettings.MoodSettings.MAX);
    }


    public bool HasSmallStaminaLeft() {
        // True when paying the cost leaves zero or more: stamina 10 with a small cost of 15 gives
        // -5, so false.
        return (stamina + SmallStaminaCost) >= 0;
    }   


    public bool HasMediumStaminaLeft() {
        return (stamina + MediumStaminaCost) >= 0;
    } 
}
}
