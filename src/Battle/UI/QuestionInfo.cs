/*
 * Describes a question's word range and owner; the CT variant also holds the answer options and
 * the index of the correct one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Grammarian.Battle.UI
{
	public struct FTWQuestionInfo : IQuestionInfo
	{
		public int MinWordID { get; set; }
		public int MaxWordID { get; set; }
		public PlayerType PlayerType { get; set; }
	}
	public struct CTQuestionInfo : IQuestionInfo
	{
		public int MinWordID { get; set; }
		public int MaxWordID { get; set; }
		public PlayerType PlayerType { get; set; }

		public int selectedOpt, answerIndex;
		public bool isQuestion;
		public List<string> options;

		/// <summary>
		/// Indexes options directly, so selectedOpt must be in range.
		/// </summary>
		public string SelectedOption { get { return options[selectedOpt]; } }

		/// <summary>
		/// Picks uniformly among every index except answerIndex. For example, 4 options with answer
		/// 2 give one of 0, 1 or 3. With null options, or only the answer itself, the lookup throws
		/// and -1 is returned.
		/// </summary>
		public int GetRandomWrongIndex()
		{
			try
			{
				var tmp = new List<int>();
				for (int i = 0; i < options.Count; i++)
				{
					if (i != answerIndex)
						tmp.Add(i);
				}
				return tmp[UnityEngine.Random.Range(0, tmp.Count)];
			}
			catch { }

			return -1;
		}
	}
}
