/*
 * Gives a hint range to the first gameplay document, in list order, that still has an unanswered
 * word, then reports success; a negative min or max means the document has none.
 */
using UnityEngine;
using Grammarian.UI;

namespace Grammarian.Gameplay {
public class InvMagnifier : Inventory {
    public override bool ApplyEffects() {
        CanvasGameplay canvasGameplay = FindObjectOfType<CanvasGameplay>();
        if (canvasGameplay != null) {
            foreach (UIDocument doc in canvasGameplay.documents) {
                var minmax = doc.FindUnansweredWordIndex();
                
                if (minmax.min >= 0 && minmax.max >= 0) {
                    doc.GetComponent<HintManager>().GiveHints(minmax.min, minmax.max);
                    return true;
                }
            }
        }

        return false;
    }
}
}
