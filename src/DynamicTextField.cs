/*
 * Builds a TextMeshPro label from SourceText by substituting each stored '#key' token with its
 * text, and it also runs in edit mode.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

[RequireComponent(typeof(TextMeshProUGUI))]
[ExecuteInEditMode]
public class DynamicTextField : MonoBehaviour
{
    public string SourceText;

    private TextMeshProUGUI _textMeshField;
    private Dictionary<string, string> _replacements = new Dictionary<string, string>();

    public void ReplaceTextForKey(string key, string replacementText, bool updateGUIText = true)
    {
        // The '#' prefix is added here, so key "score" replaces "#score" in SourceText.
        _replacements[FormatKey(key)] = replacementText;
        if (updateGUIText)
            UpdateText();
    }

    public void ReplaceText(Dictionary<string, string> keyToText, bool updateGUIText = true)
    {
        // Replaces the whole map, and these keys are used as given, without the '#' prefix.
        _replacements = keyToText;
        if (updateGUIText)
            UpdateText();
    }

    public void UpdateText()
    {
        if (_textMeshField == null)
        {
            _textMeshField = GetComponent<TextMeshProUGUI>();
        }

        string result = SourceText;

        // Replacements run in dictionary order on the running result, so inserted text that
        // contains another token can itself be replaced.
        foreach (var replaceData in _replacements)
        {
            result = result.Replace(replaceData.Key, replaceData.Value);
        }

        _textMeshField.SetText(result);
    }

    private string FormatKey(string key)
    {
        return string.Format("#{0}", key);
    }
}
