/*
 * Runs the end-of-level sequence on this canvas: it switches between the score and review panels,
 * and GoHome starts a chain of popups in which each OK callback calls the next step. The chain
 * runs GoHome, ShowPerformanceReport, ShowMoodReport and then ShowDialog, which writes the results
 * to the save data through UpdateSaveGame and moves to the next scene, sometimes after a dialog
 * board. The steps share the SavegameManager data, so their order matters: levelsFailed is raised
 * before UpdateSaveGame checks it, and the mood change is applied before the player's mood is
 * saved.
 */
using System;
using DG.Tweening;
using Grammarian.Battle.UI;
using Grammarian.Document;
using Grammarian.Gameplay;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Grammarian.UI {
	/// <summary>
	/// LvComplete画面
	/// </summary>
	public class CanvasLvComplete : MonoBehaviour {
		/// <summary>
		/// Selects the visible panel: Score shows only scoreUI, Review shows only reviewUI, and
		/// None hides both.
		/// </summary>
		public enum Mode {
			None,
			Score,
			Review,
		}
		/// <summary>
		/// Set in the Inspector and applied in Start; after that, SetMode keeps it in step with the
		/// panels.
		/// </summary>
		public Mode mode;
		[Header("Assets")]
		public FaderBeginBattle battleFader;
		[Header("Components")]
		public UIScore scoreUI;
		public UIReview reviewUI;
		[Header("Sound")]
		public AudioReferer promotionSound;
		public AudioReferer moodIncreaseSound;
		public AudioReferer moodDecreaseSound;
		
		#region MonoBehaviour implementations

		void Start() {
			SetMode(mode);
		}

		/// <summary>
		/// Runs on every enable, so the canvas is bound again to the current main camera each time
		/// it is shown.
		/// </summary>
		void OnEnable() {
			var canvas = GetComponent<Canvas>();
			canvas.worldCamera = Camera.main;
		}

		#endregion

		/// <summary>
		/// Wrappers for SetMode that take no arguments, so they can be used where a parameterless
		/// method is needed.
		/// </summary>
		public void SetModeToNone() {
			SetMode(Mode.None);
		}
		public void SetModeToScore() {
			SetMode(Mode.Score);
		}
		public void SetModeToReview() {
			SetMode(Mode.Review);
		}
		/// <summary>
		/// Any value other than Score or Review goes to the default branch and closes both panels.
		/// </summary>
		public void SetMode(Mode mode) {
			this.mode = mode;
			switch (mode) {
				case Mode.Score:
					scoreUI.Show();
					reviewUI.Close();
					break;
				case Mode.Review:
					scoreUI.Close();
					reviewUI.Show();
					break;
				default:
					scoreUI.Close();
					reviewUI.Close();
					break;
			}
		}

		/// <summary>
		/// ここから次のシーンまたは減給する
		/// </summary>
		public void GoHome() {
			var canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();

			// 残金がスコアの合計よりも足りない場合は、ダウングレードシステムを導入する
			if (SavegameManager.Instance.data.money + scoreUI.TotalPayment <= 0) {
				// Example: money 50 and TotalPayment -80 give -30, so the downgrade popup appears
				// and its OK button continues to ShowPerformanceReport. Money 50 and payment -50
				// give 0, which also shows the popup.
				canvasPlayer.popupWindow.Show(PopupMessageAssets.Instance.apartmentDowngrade, WindowPopup.ButtonType.OK, ShowPerformanceReport);
			} else {
				// Without the popup, the next step is called directly with OK, as if the dialog
				// had been confirmed.
				ShowPerformanceReport(WindowPopup.DialogResult.OK);
			}
		}

		/// <summary>
		/// 実績を表示(評価)
		/// </summary>
		/// <param name="dialogResult"></param>
		private void ShowPerformanceReport(WindowPopup.DialogResult dialogResult) {
			// Every path through this method ends in ShowMoodReport, either directly or as the OK
			// callback of a popup.
			var canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
			var canvasGameplay = FindObjectOfType<CanvasGameplay>();

			// 失敗時の減給の処理
			if (!scoreUI.IsPassed) {
				// 初回業務の場合はスキップ
				if (SavegameManager.Instance.data.currentStage == StageInfo.Instance.data[0].stringID) {
					// Returns here before levelsFailed is raised, so a fail on the first stage
					// listed in StageInfo never counts toward a downgrade.
					ShowMoodReport(WindowPopup.DialogResult.OK);
					return;
				}

				// Raised here, before UpdateSaveGame runs, so the check there sees this fail and
				// lowers the stage once the limit is reached.
				SavegameManager.Instance.data.levelsFailed++;

				// 役職のダウングレード実施
				if (SavegameManager.Instance.data.levelsFailed >= OfficeSettings.Instance.maxFailsToDowngrade) {
					var message = new PopupMessageAssets.PopupMessage();

					// 役職のダウングレードかどうか確認
					if (canvasGameplay.IsNextDemotion()) {
						// CanvasGameplay decides between office demotion and job demotion, and the
						// [position] placeholder in the chosen message is replaced with the
						// position it reports.
						message = canvasGameplay.IsNextDowngradeOffice() ? PopupMessageAssets.Instance.officeDemotion : PopupMessageAssets.Instance.jobDemotion;
						message = message.ReplaceMessage("[position]", canvasGameplay.GetDowngradePosition());
					} else {
						message = PopupMessageAssets.Instance.levelDowngrade;
					}

					canvasPlayer.popupWindow.Show(message, WindowPopup.ButtonType.OK, ShowMoodReport);
				}
				// 役職のダウングレード予告
				else if (SavegameManager.Instance.data.levelsFailed >= OfficeSettings.Instance.maxFailsToDowngrade - 1) {
					// Example: with maxFailsToDowngrade 3 and levelsFailed 2, this branch runs and
					// [count] becomes "2 days"; a count of 1 or less uses "day". At levelsFailed
					// 3, the downgrade branch above runs instead.
					string days = string.Format("{0} {1}", SavegameManager.Instance.data.levelsFailed, SavegameManager.Instance.data.levelsFailed <= 1 ? "day" : "days");
					var message = PopupMessageAssets.Instance.levelDowngradeWarning.ReplaceMessage("[count]", days);
					canvasPlayer.popupWindow.Show(message, WindowPopup.ButtonType.OK, ShowMoodReport);
					moodDecreaseSound?.Play();
				}
				// 次のステージで評価で落とされればダウングレード実施
				else {
					ShowMoodReport(WindowPopup.DialogResult.OK);
				}
			} else {
				ShowMoodReport(WindowPopup.DialogResult.OK);
			}
		}

		/// <summary>
		/// ムードの変化情報を表示
		/// </summary>
		/// <param name="dialogResult"></param>
		private void ShowMoodReport(WindowPopup.DialogResult dialogResult) {
			var canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
			var canvasGameplay = FindObjectOfType<CanvasGameplay>();
			// The bonus for the current score is truncated to an int, so 2.7 becomes 2 and any
			// value between -1 and 1 becomes 0, which shows no popup.
			var moodBonus = (int) GameplaySettings.Instance.mood.GetBonusMood(scoreUI.CurrentScore);

			// ムードの変化状態を表示
			if (moodBonus != 0) {
				// The mood changes here, before ShowDialog runs, so UpdateSaveGame saves the
				// player's mood with this bonus included.
				PersistentObject<PlayerManager>.GetActiveObject().AddMood(moodBonus);

				// ボーナスがプラス時
				if (moodBonus > 0) {
					// Positive values get an explicit plus sign, so 3 shows as +3. Negative values
					// already carry their minus sign from ToString.
					canvasPlayer.popupWindow.Show(PopupMessageAssets.Instance.moodIncrease.ReplaceMessage("[mood]", "+" + moodBonus.ToString()), WindowPopup.ButtonType.OK, ShowDialog);
					moodIncreaseSound?.Play();
				}
				// ボーナスがマイナス時
				else {
					canvasPlayer.popupWindow.Show(PopupMessageAssets.Instance.moodDecrease.ReplaceMessage("[mood]", moodBonus.ToString()), WindowPopup.ButtonType.OK, ShowDialog);
					moodDecreaseSound?.Play();
				}
			} else {
				ShowDialog(WindowPopup.DialogResult.OK);
			}
		}

		/// <summary>
		/// ダイアログ表示
		/// </summary>
		/// <param name="dialogResult"></param>
		private void ShowDialog(WindowPopup.DialogResult dialogResult) {
			var canvasGameplay = FindObjectOfType<CanvasGameplay>();
			var type = UIDialog.TriggerType.AfterOffice;
			// Both flags are read before UpdateSaveGame advances the stage, so they describe the
			// level just played. A pass on the maximum stage, or on a stage followed by a
			// promotion, leads to the battle scene.
			bool isLvMax = SavegameManager.Instance.MaxStageReached();
			bool isNextPromotion = canvasGameplay.IsNextPromotion();
			bool isNextBattle = (isLvMax || isNextPromotion);
			// The scene name is also fixed before UpdateSaveGame runs, so an apartment index reset
			// there does not change the scene chosen for this transition.
			string nextScene = GetNextSceneName(scoreUI.IsPassed, isNextBattle);

			// リザルト情報を保存
			UpdateSaveGame();

			// 演出が存在するかを確認
			if (scoreUI.IsPassed && canvasGameplay != null && canvasGameplay.dialogUI.HasDialog(canvasGameplay.stageID, type, true)) {
				// A board is looked up only after a pass, and only when CanvasGameplay reports an
				// after-office dialog for this stage.
				var boardName = canvasGameplay.dialogUI.GetBoardName(canvasGameplay.stageID, type);

				if (!string.IsNullOrEmpty(boardName)) {
					// The tween targets the current position, so the canvas does not move and the
					// tween only waits showDuration. After that wait, this canvas is hidden and
					// the board plays, and OpenNextScene runs when the board finishes.
					transform.DOMove(transform.position, CanvasFader.Instance.showDuration).OnComplete(() => {
						gameObject.SetActive(false);
						canvasGameplay.dialogUI.Play(boardName, () => OpenNextScene(nextScene));
					});
				}
			} else {
				OpenNextScene(nextScene);
			}
		}

		/// <summary>
		/// nextSceneをもとにシーン名を取得
		/// </summary>
		/// <param name="isPassed"></param>
		/// <param name="isNextBattle"></param>
		/// <returns></returns>
		private string GetNextSceneName(bool isPassed, bool isNextBattle) {
			// Only a pass with isNextBattle goes to the battle scene; every other result returns
			// to the scene of the current apartment.
			return (isPassed && isNextBattle) ? GameplaySettings.Instance.battleScene : ApartmentSettings.Instance.GetCurrentApartmentData().sceneName;
		}

		private void OpenNextScene(string sceneName) {
			// バトル画面専用の遷移
			if (sceneName == GameplaySettings.Instance.battleScene) {
				var canvasGameplay = FindObjectOfType<CanvasGameplay>();

				// The prefab reference is replaced by the new instance. The instance is
				// initialized with the stage ID and loads the battle scene once its show animation
				// completes.
				battleFader = Instantiate(battleFader);
				battleFader.Initialize(canvasGameplay.stageID);
				battleFader.Show(() => {
					SceneManager.LoadScene(sceneName);
				});
			} else {
				// Other scenes load in the callback raised once the shared CanvasFader has covered
				// the screen.
				var onCovered = new CanvasFader.FaderEvent();
				onCovered.AddListener(() => SceneManager.LoadScene(sceneName));
				CanvasFader.Instance.Show(onCovered);
			}
		}

		private void UpdateSaveGame() {
			var canvasGameplay = FindObjectOfType<CanvasGameplay>();
			var playerManager = PersistentObject<PlayerManager>.GetActiveObject();
			// Computed before AddStage, so it describes the stage just played.
			bool isLastStage = canvasGameplay.IsNextPromotion() || SavegameManager.Instance.MaxStageReached();

			// 報酬
			SavegameManager.Instance.AddMoney(scoreUI.TotalPayment);
			// ステージ進行判定
			SavegameManager.Instance.data.stamina = playerManager.stamina;
			SavegameManager.Instance.data.mood = playerManager.mood;
			// A pass marks a new briefing as pending, and a fail clears the flag.
			SavegameManager.Instance.data.hasNewBriefing = scoreUI.IsPassed;

			// クリア判定
			if (scoreUI.IsPassed) {
				AnalyticsManager.LevelComplete(canvasGameplay.stageID, scoreUI.CurrentScore);

				// 最終Lvの際は進まない
				if (!isLastStage) {
					// On the last stage, a pass is recorded but the stage does not advance.
					SavegameManager.Instance.AddStage();
				}

				// Any pass clears the fail count.
				SavegameManager.Instance.data.levelsFailed = 0;
			} else {
				AnalyticsManager.LevelFail(canvasGameplay.stageID, scoreUI.CurrentScore);

				// 失敗回数を超えた場合は減給実施
				if (SavegameManager.Instance.data.levelsFailed >= OfficeSettings.Instance.maxFailsToDowngrade) {
					// ShowPerformanceReport has already raised levelsFailed for this run. For
					// example, with a limit of 3, the third fail in a row lowers the stage and
					// resets the count to 0.
					SavegameManager.Instance.SubtractStage();
					SavegameManager.Instance.data.levelsFailed = 0;
				}
			}

			// 次のダウングレートに行かないよう、所持金がなくなった場合は最初のステージへ飛ばす
			if (SavegameManager.Instance.data.money <= 0) {
				// Checked after the payment is added, so a result that leaves money at 0 or below
				// sends the player back to the apartment at index 0.
				SavegameManager.Instance.data.apartmentIndex = 0;
			}

			// 次のステージへ行くためにショッピングアイテムを削除する
			SavegameManager.Instance.data.shoppingData.ClearItems();

			// ドキュメントの結果を保存
			SavegameManager.Instance.data.news = new System.Collections.Generic.List<CGDocument.Consequence>();

			// Each document is handled in its own try block, so an exception in one is logged, the
			// loop continues with the rest, and Save below still runs.
			foreach (var doc in canvasGameplay.documents) {
				try {
					if (doc.uiType == UIDocument.UIType.Consequential) {
						var cgDoc = (CGDocument) doc.Document;
						var reportInfo = doc.GenerateReport();
						// Example: 7 correct out of 10 questions gives 70, which meets a passing
						// grade of 70 and adds passedConsequence. 6 out of 10 gives 60 and adds
						// failedConsequence.
						float grade = (100.0f * reportInfo.correct) / reportInfo.totalQuestion;
						float passing = cgDoc.passingGrade;

						SavegameManager.Instance.data.news.Add(grade >= passing ? cgDoc.passedConsequence : cgDoc.failedConsequence);

						Debug.LogFormat("grade:{0} || passing_grade:{1}", grade, passing);
					}
				} catch (Exception e) {
					Debug.LogError(e);
				}
			}

			// Called last, after every save field above has been updated.
			SavegameManager.Instance.Save();
		}
	}
}
