/*
 * With an active player, plays the watch's stamina animation, adds staminaAmt without the mood
 * modifier (clamped to 0 to 100) and destroys the item; otherwise the item stays and reports
 * failure.
 */
using UnityEngine;
using UnityEngine.UI;
using Grammarian.UI;

namespace Grammarian.Gameplay {
public class InvStamina : Inventory {
    public float staminaAmt;

    public override bool ApplyEffects() {
        PlayerManager playerManager = PlayerManager.GetActiveObject();

        if (playerManager != null) {
            CanvasPlayer.GetActiveObject().smartWatchUI.PlayStamina();

            playerManager.AddStamina(staminaAmt, false);
            Destroy(gameObject);
            return true;
        }

        return false;
    }
}
}
