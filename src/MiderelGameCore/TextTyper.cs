/*
 * Reveals a message one character at a time in a TextMeshProUGUI.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace MiderelGameCore
{
    public class TextTyper : MonoBehaviour
    {
        public TextMeshProUGUI _textField;
        private string _message = string.Empty;
        public float letterPause = 0.2f;

        public void Start()
        {
            _textField = GetComponent<TextMeshProUGUI>();
        }

        public void ShowText(string text)
        {
            _message = text;
            _textField.text = string.Empty;
            StartCoroutine(TypeText());
        }

        /// <summary>
        /// Each character waits one frame and then letterPause seconds, so 5 characters at 0.2 take
        /// about 1 second plus 5 frames.
        /// </summary>
        private IEnumerator TypeText()
        {
            foreach (char letter in _message.ToCharArray())
            {
                _textField.text += letter;
                yield return 0;
                yield return new WaitForSeconds(letterPause);
            }
        }
    }
}
