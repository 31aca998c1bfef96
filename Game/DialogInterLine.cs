/// <summary>
/// Dialog line asset that also holds the lines offered as answers.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "Dialog Interactive Line", menuName = "CyberHook/Dialog/Interactive Line", order = 3)]
public class DialogInterLine : DialogLine{

	[UnityEngine.Header("Answer")]
	public DialogLine[] AnswerLines;
}
