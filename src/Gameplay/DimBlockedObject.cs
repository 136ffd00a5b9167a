/*
 * Component with no members and no behaviour of its own.
 */
using UnityEngine;
using Grammarian.UI;

namespace Grammarian.Gameplay {
	public class DimBlockedObject : MonoBehaviour {
	}
}
