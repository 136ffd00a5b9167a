/*
 * Furniture whose effect adds moodAmt to the active player's mood, returning true only when a
 * player object was found.
 */
using UnityEngine;

namespace Grammarian.Gameplay
{
    public class MoodFurniture : Furniture
    {
        public float moodAmt;

        public override bool ApplyEffect()
        {
            var player = PlayerManager.GetActiveObject();
            if (player != null)
            {
                player.AddMood(moodAmt);
                return true;
            }
            return false;
        }
    }
}
