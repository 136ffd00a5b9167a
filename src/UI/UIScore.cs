/*
 * Fills the end-of-stage score sheet from the gameplay canvas's report summary. It computes a
 * percentage score and compares it to the stage's passing grade. It builds the day's payment from
 * base salary, time bonus and combo money minus penalty and apartment rent, writing each piece to
 * its own label. It also resets the combo counter, and Show and Close only toggle the object.
 */
using Grammarian.Document;
using Grammarian.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class UIScore : MonoBehaviour
    {
        [Header("Components")] public TMP_Text scoreNumText;
        public TMP_Text scoreTagText;
        public TMP_Text correctText;
        public TMP_Text wrongText;
        public TMP_Text missedText;
        public TMP_Text passGradeSuccessText;
        public TMP_Text passGradeFailedText;
        public TMP_Text baseSalaryText;
        public TMP_Text penaltyText;
        public TMP_Text timeText;
        public TMP_Text comboText;
        public TMP_Text apatoRentText;
        public TMP_Text totalText;
        public TMP_Text titleTxt;
        public Image scoreBackground;
        public Transform scoreParticle;

        public int CurrentScore { get; private set; }
        public int PassingGrade { get; private set; }
        public int TotalPayment { get; private set; }
        public bool IsPassed => CurrentScore >= PassingGrade;

        /// <summary>
        /// CurrentScore, PassingGrade and TotalPayment are set only here, so this must run before
        /// they are read.
        /// </summary>
        public void Initialize(CanvasGameplay gameplayCanvas, TimeManager timeManager)
        {
            var comboManager = gameplayCanvas.GetComponent<ComboManager>();
            var reportInfo = gameplayCanvas.GenerateReportSummary();
            // Time left before the stage's ending time; its total hours feed the time bonus.
            var remainingTime = gameplayCanvas.EndingTime.Subtract(timeManager.Time);
            // The combo count is reset here, while collectedMoney is still read further down.
            comboManager.combo = 0;

            PassingGrade = gameplayCanvas.briefingUI.assets.GetPassingGrade(gameplayCanvas.stageID);
            // Truncated percentage: 7 correct of 9 is 77.78, stored as 77.
            CurrentScore = (int)((float)reportInfo.correct / reportInfo.totalQuestion * 100);
            var scoreTag = GameplaySettings.Instance.score.GetTag(CurrentScore);

            scoreNumText.text = CurrentScore.ToString();
            scoreTagText.text = scoreTag.tag;
            correctText.text = $"{reportInfo.correct}/{reportInfo.totalQuestion}";
            wrongText.text = reportInfo.wrong.ToString();
            missedText.text = reportInfo.missed.ToString();
            // Level is the stage's StageInfo index plus one, so index 0 shows Level 1.
            titleTxt.text = $"Score | Level {StageInfo.Instance.GetIndex(gameplayCanvas.stageID) + 1}";

            // Exactly one of the pass and fail grade boxes is shown.
            passGradeSuccessText.transform.parent.gameObject.SetActive(IsPassed);
            passGradeSuccessText.text = PassingGrade.ToString();
            passGradeFailedText.transform.parent.gameObject.SetActive(!IsPassed);
            passGradeFailedText.text = PassingGrade.ToString();

            var baseSalary = OfficeSettings.Instance.GetBaseSalary(gameplayCanvas.stageID);
            var apatoRent = ApartmentSettings.Instance.GetCurrentApartmentData().dailyRent;
            var scoreMoney = ScoreUtility.CalculateScoreMoney(reportInfo.correct, reportInfo.totalQuestion,
                baseSalary);
            var penalty = ScoreUtility.CalculatePenalty(reportInfo.correct, reportInfo.totalQuestion, baseSalary);
            var timeBonus = ScoreUtility.CalculateTimeBonus(remainingTime.TotalHours, scoreMoney);
            var comboMoney = comboManager.collectedMoney;
            // For example, salary 100, time bonus 20, combo 15, penalty 30 and rent 25 give 80.
            // Nothing stops the total from going negative.
            TotalPayment = baseSalary + timeBonus + comboMoney - penalty - apatoRent;

            baseSalaryText.text = baseSalary.ToString();
            // Penalty and rent are displayed negated, so a penalty of 30 shows as "-30".
            penaltyText.text = $"{-penalty}";
            timeText.text = timeBonus.ToString();
            comboText.text = comboMoney.ToString();
            apatoRentText.text = $"{-apatoRent}";
            totalText.text = TotalPayment.ToString();
            scoreBackground.color = scoreTag.color;
            // Particles appear only for scores of 80 and up.
            scoreParticle.gameObject.SetActive(CurrentScore >= 80);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
