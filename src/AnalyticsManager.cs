/*
 * Sends game events to Unity Analytics. These cover a game start tagged with gender, level
 * complete, fail and quit with level ID and score, and custom events for spending and music. Every
 * method builds a new parameter dictionary and makes one AnalyticsEvent call, and no state is kept
 * between calls.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

namespace Grammarian
{
	public static class AnalyticsManager
	{
		public static void NewGame(Gender gender)
		{
			// The gender is the only parameter sent with the game-start event, under the key
			// gender.
			var eventData = new Dictionary<string, object>();
			eventData.Add("gender", gender);
			AnalyticsEvent.GameStart(eventData);
		}

		public static void LevelComplete(string levelID, int score)
		{
			AnalyticsEvent.LevelComplete(levelID, GetLevelParameters(levelID, score));
		}

		public static void LevelFail(string levelID, int score)
		{
			AnalyticsEvent.LevelFail(levelID, GetLevelParameters(levelID, score));
		}

		public static void LevelQuit(string levelID, int score)
		{
			AnalyticsEvent.LevelQuit(levelID, GetLevelParameters(levelID, score));
		}

		/// <summary>
		/// All three level events use this, so each carries the same level_id and score keys
		/// besides the level ID passed as the event's own argument.
		/// </summary>
		private static Dictionary<string, object> GetLevelParameters(string levelID, int score)
		{
			var parameters = new Dictionary<string, object>();
			parameters.Add("level_id", levelID);
			parameters.Add("score", score);
			return parameters;
		}

		public static void SpendConsumable(int totalSpent)
		{
			// Both spending events send a single total_spent value and differ only in event name.
			string customEvent = "spend_consumable";
			var parameters = new Dictionary<string, object>();
			parameters.Add("total_spent", totalSpent);
			AnalyticsEvent.Custom(customEvent, parameters);
		}
		
		public static void SpendFurniture(int totalSpent)
		{
			string customEvent = "spend_furniture";
			var parameters = new Dictionary<string, object>();
			parameters.Add("total_spent", totalSpent);
			AnalyticsEvent.Custom(customEvent, parameters);
		}

		public static void PlayMusic(string musicTitle)
		{
			string customEvent = "music";
			var parameters = new Dictionary<string, object>();
			parameters.Add("title", musicTitle);
			AnalyticsEvent.Custom(customEvent, parameters);
		}
	}
}
