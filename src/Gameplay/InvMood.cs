/*
 * With an active player, plays the watch's mood animation, adds moodAmt (clamped by AddMood) and
 * destroys the item; without a player the item stays and reports failure.
 */
using UnityEngine;
using UnityEngine.UI;
using Grammarian.UI;

namespace Grammarian.Gameplay {
public class InvMood : Inventory {
    public float moodAmt;

    public override bool ApplyEffects() {
        PlayerManager playerManager = PlayerManager.GetActiveObject();

        if (playerManager != null) {
            CanvasPlayer.GetActiveObject().smartWatchUI.PlayMood();

            playerManager.AddMood(moodAmt);
            Destroy(gameObject);
            return true;
        }

        return false;
    }
}
}
