/*
 * Holds one answer's result: a score, a status code from the constants below, and which side
 * answered; Unknown has code -99, zero score and no side.
 */
namespace Grammarian.Battle.UI
{
	public struct AnswerFeedback
	{
		public const int CORRECT_CODE = 0;
		public const int WRONG_CODE = 1;
		public const int MISSING_CODE = 2;
		public const int UNKNOWN_CODE = -99;
		public static AnswerFeedback Unknown => new AnswerFeedback
		{
			feedbackCode = UNKNOWN_CODE, score = 0, caller = PlayerType.None
		};

		public float score;
		public int feedbackCode;
		public PlayerType caller;
	}
}
