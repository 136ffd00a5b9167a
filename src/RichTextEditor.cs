/*
 * Holds no logic; it only forces a TextMeshProUGUI onto its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class RichTextEditor : MonoBehaviour
{
}
