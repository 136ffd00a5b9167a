/*
 * Distinguishes pointer events raised by a mouse from those raised by touch.
 */
using UnityEngine;

namespace Rewired.Integration.UnityUI {
	public enum PointerEventType {
		Mouse,
		Touch
	}
}
