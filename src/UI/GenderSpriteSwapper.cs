/*
 * Picks this object's sprite from the saved player gender each time it is enabled, choosing among
 * three assigned sprites.
 */
using UnityEngine;

namespace Grammarian.UI
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class GenderSpriteSwapper : MonoBehaviour
    {
        public Gender gender;

        public Sprite maleSprite;
        public Sprite femaleSprite;
        public Sprite genderlessSprite;

        private void OnEnable()
        {
            // Overwritten on every enable, so a value set in the inspector does not survive.
            gender = SavegameManager.Instance.data.playerGender;

            SpriteRenderer rend = GetComponent<SpriteRenderer>();
            Sprite sprite = rend.sprite;

            // Any other gender value keeps the renderer's current sprite.
            switch (SavegameManager.Instance.data.playerGender)
            {
                case Gender.Female:
                    sprite = femaleSprite;
                    break;

                case Gender.Male:
                    sprite = maleSprite;
                    break;

                case Gender.None:
                    sprite = genderlessSprite;
                    break;
            }

            rend.sprite = sprite;
        }
    }
}
