/*
 * Furniture whose effect adds staminaAmt, set between 0 and 100 in the inspector, to the active
 * player's stamina, returning true only when a player exists.
 */
using UnityEngine;

namespace Grammarian.Gameplay
{
    public class StaminaFurniture : Furniture
    {
        [Range(0, 100)] public float staminaAmt;

        public override bool ApplyEffect()
        {
            var player = PlayerManager.GetActiveObject();
            if (player != null)
            {
                player.AddStamina(staminaAmt, false);
                return true;
            }
            return false;
        }
    }
}
