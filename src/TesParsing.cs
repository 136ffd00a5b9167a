/*
 * Parses the JSON in source into a CTConsequentialContainer and logs how many
 * cloze_consequential_export entries it holds.
 */
using UnityEngine;
using Grammarian.Brirelin;

public class TesParsing : MonoBehaviour
{
    [TextArea]
    public string source;

    public void Parse()
    {
        var container = JsonUtility.FromJson<CTConsequentialContainer>(source);
        Debug.Log(container.cloze_consequential_export.Length);
    }
}
