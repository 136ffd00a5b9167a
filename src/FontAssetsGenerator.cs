/*
 * Measures the sibling TMP_Text into a FontAssets asset; ClearCharacters fills the text with
 * printable ASCII so that Generate can then record those glyphs.
 */
using UnityEngine;
using TMPro;
using System;

namespace Grammarian {
	[RequireComponent(typeof(TMP_Text))]
	public class FontAssetsGenerator : MonoBehaviour {
		public FontAssets       assets;

		TMP_Text                m_text;

		public void Generate() {
			if (m_text==null) m_text = GetComponent<TMP_Text>();
			// Forces a mesh rebuild so textInfo reflects the current text before the widths are
			// read.
			m_text.ForceMeshUpdate();
			assets.UpdateItems(m_text);
		}

		public void ClearCharacters() {
			string chars = "";
			for (int i=32;i<=126;i++) {
				chars+=Convert.ToChar(i);
			}
			if (m_text==null) m_text = GetComponent<TMP_Text>();
			m_text.text = chars;
		}
	}
}
