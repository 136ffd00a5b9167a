/*
 * Stores per-character glyph widths measured from a TextMeshPro text and uses them to estimate how
 * wide a string renders at a given font size.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine.Serialization;

namespace Grammarian {
	public class FontAssets : ScriptableObject {
		[Serializable]
		public struct Item {
			public char character;
			public float width;
		}

		public float        fontSize;
		public List<Item>   items;
		public Dictionary<char, float> Dictionary
		{
			get
			{
				// Built once and cached until UpdateItems replaces the items.
				if (m_itemDict == null) {
					m_itemDict = GenerateItemDictionary (items);
				}
				return m_itemDict;
			}
		}

		private Dictionary<char, float> m_itemDict;

		Dictionary<char, float> GenerateItemDictionary(List<Item> items) {
			Dictionary<char, float> dict = new Dictionary<char, float> ();
			foreach (var item in items){
				// When a character appears more than once, its first measured width is kept.
				if (!dict.ContainsKey (item.character)) {
					dict.Add (item.character, item.width);
				}
			}
			return dict;
		}

		public void UpdateItems(TMP_Text text) {
			items = new List<Item> ();
			for (int i = 0; i < text.textInfo.characterCount; i++){
				TMP_CharacterInfo info = text.textInfo.characterInfo[i];
				// The width is the horizontal span between the glyph quad's corners.
				float width = info.topRight.x - info.bottomLeft.x;
				items.Add(new Item() {
					character = info.character,
					width = width
				});
			}
			fontSize = text.fontSize;
			// Invalidates the cached dictionary so the next lookup rebuilds it from the new items.
			m_itemDict = null;
		}

		const float M_SPACEMOD = 1.1f;
		public float GetWidth(string message, float fontSize){
			if(fontSize <= 0f) {
				return 0f;
			}

			try {
				float result = 0f;
				// Widths scale linearly with font size. If glyphs were measured at size 20 and 'a'
				// is 10 wide, then at size 30 each 'a' counts 15, so "aa" sums to 30 and returns
				// 33 after the 1.1 spacing factor. Characters without a measurement add nothing.
				float sizeMod = fontSize / this.fontSize;
				foreach (char c in message) {
					if(Dictionary.ContainsKey(c)) result += Dictionary[c] * sizeMod;
				}
                
				return result * M_SPACEMOD;
			} catch(Exception e) {
                Debug.Log(e);
            }

			// Any failure, such as a null message, falls back to fontSize times the spacing
			// factor.
			return fontSize * M_SPACEMOD;
		}

	}
}
