/*
 * Groups sprite arrays for avatar backgrounds and for male, female and genderless avatars.
 */
using UnityEngine;

namespace Grammarian {
	public class AvatarAssets : ScriptableObject {
		public Sprite[]		backgrounds;
		public Sprite[]		maleAvatars;
		public Sprite[]		femaleAvatars;
		public Sprite[]		genderlessAvatars;
	}
}
