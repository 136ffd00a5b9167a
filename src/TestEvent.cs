/*
 * Logs a TextInfo's character index, character length, character and word, one per line.
 */
using UnityEngine;
using Grammarian.UI;

public class TestEvent : MonoBehaviour
{
    public void DebugInfo(TextInfo info)
    {
        Debug.LogFormat("index:{0}\nlength:{1}\nletter:{2}\nword:{3}", info.characterIndex, info.characterLength, info.character, info.word);
    }
}
