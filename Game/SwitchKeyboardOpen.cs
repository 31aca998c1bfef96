/*
 * Holds a static ShowKeyboard entry point that takes a TMP_InputField.
 */
using TMPro;
using UnityEngine;

public class SwitchKeyboardOpen : MonoBehaviour
{
    private static bool _keyboardIsInit;

    private void Start()
    {
        
    }

    public static void ShowKeyboard(TMP_InputField targetField)
    {
    }

}
