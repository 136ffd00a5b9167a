/*
 * Declares an empty Unity component with no fields or behavior of its own.
 */
using HyperCasual.Gameplay;
using UnityEngine;

namespace Grammarian.UI
{
    public class ButtonTestMode : MonoBehaviour
    {
    }
}
