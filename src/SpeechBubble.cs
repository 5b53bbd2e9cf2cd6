/*
 * Holds a reference to a TextMeshPro UI text, with no behaviour.
 */
using TMPro;
using UnityEngine;

public class SpeechBubble : MonoBehaviour
{
    public TextMeshProUGUI text;
}
