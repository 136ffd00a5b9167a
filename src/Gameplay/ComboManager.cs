/*
 * Tracks the answer streak. DoCombo raises the combo, restarts a level-dependent countdown and may
 * pay a tier bonus, while Update runs the countdown down and drops the combo when it expires.
 * DoBruteAnswer keeps a separate click count in its own short window.
 */
using UnityEngine;
using Grammarian.UI;
using Grammarian.Battle.Gameplay;

namespace Grammarian.Gameplay {
public class ComboManager : MonoBehaviour {
    public GameplaySettings.ComboSettings.Data? Data { get; private set; }
    public int combo;
    public int highestCombo;
    [Range(0f, 1f)] public float cooldown;
    public int collectedMoney;

    private int m_bruteAttempt;
    private float m_comboT, m_comboMaxT;
    private float m_bruteT;

    protected void Awake() {
        combo = 0;
        highestCombo = 0;
        collectedMoney = 0;

        m_bruteAttempt = 0;

        m_comboT = 0f;
        m_comboMaxT = 0f;
        m_bruteT = 0f;
        
        
        Data = null;
    }


    public void DoCombo() {
        if (!enabled) return;

        combo++;

        // The countdown length is read at the current level capped at maxCombo, and the timer
        // restarts full.
        m_comboMaxT = GameplaySettings.Instance.combo.GetCooldown(Mathf.Min(combo, GameplaySettings.Instance.combo.maxCombo));
        m_comboT = m_comboMaxT;

        highestCombo = Mathf.Max(highestCombo, combo);
        
        UpdateData(combo);

        ShowReminder();
    }


    public bool DoBruteAnswer() {
        if (!enabled) return false;

        // The count is capped at minClicks, and each call reopens the window; with minClicks 3,
        // the third and later calls inside the window return true.
        m_bruteAttempt = Mathf.Min(m_bruteAttempt+1, GameplaySettings.Instance.bruteAnswer.minClicks);

        m_bruteT = GameplaySettings.Instance.bruteAnswer.cooldown;
        return m_bruteAttempt >= GameplaySettings.Instance.bruteAnswer.minClicks;
    }


    public void ResetCombo() {
        combo = 0;
        m_comboMaxT = 0f;
        m_comboT = 0f;

        EraseData();
    }


    protected void Update() {
        // Ticks the combo timer, which ends a streak once its cooldown runs out, and the brute
        // window.
        ComboUpdate();
        BruteUpdate();
    }


    private void ComboUpdate() {
        // Cooldown runs from 1 down to 0 and is 0 when no countdown runs; because the check comes
        // before the decrement, the combo clears one frame after the timer empties.
        cooldown = m_comboMaxT > 0f ? m_comboT / m_comboMaxT : 0f;

        if (cooldown <= 0f) {
            combo = 0;
        }

        m_comboT = Mathf.Max(m_comboT - Time.deltaTime, 0f);
    }


    private void BruteUpdate() {
        if (m_bruteT <= 0f) {
            m_bruteAttempt = 0;
        }

        m_bruteT = Mathf.Max(m_bruteT - Time.deltaTime, 0f);
    }


    private void UpdateData(int comboLevel) {
        // Levels below MinLevel have no tier, so Data is cleared and nothing is paid.
        if (comboLevel < GameplaySettings.Instance.combo.MinLevel) {
            Data = null;
            return;
        }

        GameplaySettings.ComboSettings.Data data = GameplaySettings.Instance.combo.GetData(comboLevel);
        int money = 0;
        float mood = 0;

        // Past MaxLevel only every interval-th level pays, with one overload stack per interval:
        // MaxLevel 10 and interval 5 give one stack at 15, two at 20 and nothing at 12.
        if (comboLevel > GameplaySettings.Instance.combo.MaxLevel) {
            int diff = comboLevel - GameplaySettings.Instance.combo.MaxLevel;

            if (diff % GameplaySettings.Instance.combo.overloadSettings.interval == 0) {
                int stackCount = (int)(diff / (float)GameplaySettings.Instance.combo.overloadSettings.interval);
                stackCount = Mathf.Max(1, stackCount);

                money = data.bonusMoney + GameplaySettings.Instance.combo.overloadSettings.extraMoney * stackCount;
                mood = data.bonusMood + GameplaySettings.Instance.combo.overloadSettings.extraMood * stackCount;
            }
        }
        else if (comboLevel == data.minComboLv) {
            // Within the range a bonus pays only on the first level of a tier.
            money = data.bonusMoney;
            mood = data.bonusMood;
        }

        if (money > 0)
            collectedMoney += money;

        if (mood > 0f)
            PlayerManager.GetActiveObject().AddMood(mood);


        // Data keeps the tier's look but carries only what this step paid.
        Data = new GameplaySettings.ComboSettings.Data() {
            caption = data.caption, color = data.color,
            isShaking = data.isShaking, minComboLv = data.minComboLv,
            bonusMoney = money,
            bonusMood = mood,
        };
    }

    public void EraseData() {
        Data = null;
    }

    private bool ShowReminder() {
        try {
            // The reminder is skipped during battle and shown once per save, when its window is
            // closed and the combo reaches the minimum; any exception counts as not shown.
            if (FindObjectOfType<BattleManager>() != null) return false;

            CanvasPlayer canvasPlayer = CanvasPlayer.GetActiveObject();

            if (!SavegameManager.Instance.data.reminderTriggers.executeCombo && !canvasPlayer.reminderWindow.gameObject.activeInHierarchy &&
                combo >= ReminderAssets.Instance.minCombo)
            {
                canvasPlayer.reminderWindow.Show(ReminderAssets.Instance.aboutCombo, null);
                SavegameManager.Instance.data.reminderTriggers.executeCombo = true;
                return true;
            }
        }
        catch {

        }

        return false;
    }
}
}
