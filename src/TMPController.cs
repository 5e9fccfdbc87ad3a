/*
 * Test helper for TextMeshPro: it logs text overflow, logs held keys, and shows input as UTF-32
 * hex.
 */
using System;
using UnityEngine;
using TMPro;

public class TMPController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private TMP_InputField _input;

    private void Start()
    {
        Debug.Log(_text.isTextOverflowing);
        _text.enableWordWrapping = true;
        // Forcing the mesh update makes the second overflow reading reflect the wrapped layout.
        _text.ForceMeshUpdate();
        Debug.Log(_text.isTextOverflowing);
    }

    private void Update()
    {
        if (Input.anyKeyDown)
        {
            // Checks every KeyCode value on each frame in which any key is pressed.
            foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
            {
                if (Input.GetKey(keyCode))
                {
                    Debug.Log("KeyCode down: " + keyCode);
                }
            }
        }
    }

    public void Write()
    {
        byte[] bytes = System.Text.Encoding.UTF32.GetBytes(_input.text);
        string resultString = string.Empty;

        // Bytes are read in reverse, so "A", stored as 41 00 00 00, logs as 00000041.
        for (int i = bytes.Length - 1; i >= 0; i--)
        {
            resultString += bytes[i].ToString("X2");
        }

        Debug.Log("resultString: " + resultString);

        _text.text = _input.text;
    }
}
