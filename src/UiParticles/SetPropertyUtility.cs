/*
 * Assigns through a ref only when the value differs and returns true if it changed, so callers can
 * skip redundant work. SetColor compares all four channels exactly, and SetStruct uses Equals.
 */
using UnityEngine;

namespace UiParticles {
    static class SetPropertyUtility {
        public static bool SetColor(ref Color currentValue, Color newValue) {
            if (currentValue.r == newValue.r && currentValue.g == newValue.g && currentValue.b == newValue.b && currentValue.a == newValue.a)
                return false;

            currentValue = newValue;
            return true;
        }

        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct {
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }

        public static bool SetClass<T>(ref T currentValue, T newValue) where T : class {
            // Two nulls count as equal. A null current value with a non-null new one counts as a
            // change.
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
                return false;

            currentValue = newValue;
            return true;
        }
    }
}
