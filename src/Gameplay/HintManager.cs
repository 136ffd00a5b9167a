/*
 * Keeps a list of inclusive word ranges to highlight on a document as hints, redrawing them all
 * whenever the list changes. Clicking a word inside a range removes that hint. A particle cue
 * shows while any hint remains in desk mode.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Grammarian.UI;

namespace Grammarian.Gameplay {
[RequireComponent(typeof(UIDocument))]
public class HintManager : MonoBehaviour {
    public List<HighlightInfo> Info { get; private set; }

    public HighlightManager hintHighlight;
    public Transform particleHint;

    private UIDocument m_docUI;
    private InteractableText m_interactableTxt;

    public struct HighlightInfo {
        public int minWord, maxWord;
    }


    protected void Awake() {
        m_docUI = GetComponent<UIDocument>();

        m_interactableTxt = m_docUI.tmpText.GetComponent<InteractableText>();
        m_interactableTxt.onClick.AddListener(OnTextClicked);

        Info = new List<HintManager.HighlightInfo>();
    }


    public void GiveHints(int minWord, int maxWord) {
        Info.Add(new HighlightInfo() { minWord = minWord, maxWord = maxWord });
        Refresh();
    }


    public void Refresh() {
        // Clearing first keeps removed ranges from staying drawn.
        hintHighlight.ClearHighlights();
        foreach (var info in Info) {
            hintHighlight.HighlightWords(info.minWord, info.maxWord);
        }
    }


    private void OnTextClicked(TextInfo info) {
        if (Info == null || Info.Count <= 0) return;

        // Walks backwards so RemoveAt does not skip entries, and removes every range that holds
        // the clicked word, duplicates included.
        for(int i = Info.Count-1; i>=0; i--) {
            if (info.wordIndex >= Info[i].minWord && info.wordIndex <= Info[i].maxWord) {
                Info.RemoveAt(i);
            }
        }

        Refresh();
    }


    protected void Update() {
        if (Info == null || m_docUI == null) return;

        bool hasHint = Info.Count > 0 && m_docUI.mode == UIDocument.Mode.Desk;
        // Toggles the particle only when its state differs, so SetActive is not called every
        // frame.
        if (particleHint.gameObject.activeInHierarchy != hasHint) {
            particleHint.gameObject.SetActive(hasHint);
        }
    }
}
}
