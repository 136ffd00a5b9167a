/*
 * Carries the word a side answered on, and for one question type also the chosen option and the
 * on-screen click point.
 */
using UnityEngine;

namespace Grammarian.Battle.UI
{
	public struct FTWAnswerInfo : IAnswerInfo
	{
		public int WordIndex { get; set; }
		public PlayerType PlayerType { get; set; }
	}
	public struct CTAnswerInfo : IAnswerInfo
	{
		public int WordIndex { get; set; }
		public PlayerType PlayerType { get; set; }

		public int OptionIndex { get; set; }
		public Vector2 ClickPosition { get; set; }
	}
}
