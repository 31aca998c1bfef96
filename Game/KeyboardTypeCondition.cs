/*
 * Reads the active Windows keyboard layout identifier once at Start and fires OnAZERTY if it is
 * one of a fixed set of IDs, otherwise OnQWERTY; later layout changes are not seen.
 */
using System.Text;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;

public class KeyboardTypeCondition : MonoBehaviour
{
	public UnityEvent OnAZERTY;

	public UnityEvent OnQWERTY;

	private const int KL_NAMELENGTH = 9;

	[DllImport("user32.dll")]
	private static extern long GetKeyboardLayoutName(StringBuilder pwszKLID);

	private void Start()
	{
		if (IsKeyboardAZERTY())
		{
			OnAZERTY.Invoke();
		}
		else
		{
			OnQWERTY.Invoke();
		}
	}

	private bool IsKeyboardAZERTY()
	{
		// KL_NAMELENGTH: eight hex characters plus a terminator.
		StringBuilder stringBuilder = new StringBuilder(KL_NAMELENGTH);
		GetKeyboardLayoutName(stringBuilder);
		string text = stringBuilder.ToString();
		if (text == "0000080C" || text == "00000813" || text == "0001080C" || text == "0000040C" || text == "00020401")
		{
			return true;
		}
		return false;
	}
}
