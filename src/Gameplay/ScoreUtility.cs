/*
 * Salary arithmetic, each result truncated to int.
 */
using UnityEngine;

namespace Grammarian.Gameplay {
public static class ScoreUtility {
    public static int CalculateScoreMoney(int correct, int totalQuestion, int baseSalary) {
        // 7 of 10 correct on a salary of 1000 gives 700, and the penalty below gives the remaining
        // 300.
        return (int)((float)baseSalary * correct / totalQuestion);
    }
    public static int CalculatePenalty(int correct, int totalQuestion, int baseSalary) {
        return (int)(((float)(totalQuestion - correct) / totalQuestion) * baseSalary);
    }
    public static int CalculateTimeBonus(double totalHours, int money) {
        // Bonuses are a percentage from settings: 2 hours at 5 percent on 700 gives 70.
        return (int)(totalHours * (GameplaySettings.Instance.score.timeBonus/100f) * money);
    }

    public static int CalculateComboBonus(int highestCombo, int money) {
        return (int)(highestCombo * (GameplaySettings.Instance.score.comboBonus/100f) * money);
    }
}
}
