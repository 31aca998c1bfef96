/*
 * Holds the shared data of a dialog line asset: a speaker, its text entries, and the lines that
 * may follow it. NextLine reads or writes one follower chosen by NextLineIndex, and two editor
 * menu commands set a flag on every text entry.
 */
using System;
using UnityEngine;

public abstract class DialogLine : ScriptableObject{

	[Header("Speaker")]
	public DialogSpeaker Speaker;
	
	[Header("Lines"), SerializeField] public DialogTextLine[] LineTextKeys;

	[Header("Next")]
	public DialogLine[] NextLines;
	public int NextLineIndex;
	public DialogLine NextLine{
		get{
			if(NextLines == null){
				Debug.Log("Da fuk ?");
				NextLines = new DialogLine[0];
				return null;
			}
			// With three followers, index 5 reads entry 2 and index -1 reads entry 0; an empty
			// array gives null.
			return NextLines.Length == 0 ? null : NextLines[Mathf.Clamp(NextLineIndex, 0, NextLines.Length - 1)];
		}
		set{
			// Writing past the end grows the array first: two entries with index 4 become five,
			// with entries 2 and 3 left null.
			if(NextLineIndex >= NextLines.Length){
				Array.Resize(ref NextLines, NextLineIndex + 1);
			}
			NextLines[Mathf.Clamp(NextLineIndex, 0, NextLines.Length - 1)] = value;
		}
	}

	[ContextMenu("Set all lines to blocking")]
	public void SetAllLinesToBlocking(){
		for(int i = 0; i < LineTextKeys.Length; i++){
			LineTextKeys[i].IsBlocking = true;
		}
	}

	[ContextMenu("Set all lines to skippable")]
	public void SetAllLinesToSkippable(){
		for(int i = 0; i < LineTextKeys.Length; i++){
			LineTextKeys[i].IsSkippable = true;
		}
	}

	[Serializable]
	public class DialogTextLine{
		
		[SerializeField]	private string EditorName;
		public string TextKey;
		[Tooltip("Does the line get added to the active page ?")]
		public bool IsAdditive;
		public FacialExpression IN_FacialExpression;
		public FacialExpression OUT_FacialExpression;
		public string EndLineEvent;
		[Tooltip("Can the player click to complete the line")]
		public bool IsSkippable = true;
		[Tooltip("Does the user need to click to move forward in the dialog")]
		public bool IsBlocking = true;
		public float PauseOnComplete = 0.3f;
		public float TextSpeedMultiplier = 1f;
		public bool MouthMove = true;
		[SerializeField] private bool _isEditorInit = true;

		public DialogTextLine(){}

		/// <summary>
		/// Only these four fields are set; the others keep their initializer values.
		/// </summary>
		public DialogTextLine(string txt, bool add, bool skip, bool block){
			TextKey = txt;
			IsAdditive = add;
			IsSkippable = skip;
			IsBlocking = block;
		}

		public static implicit operator string(DialogTextLine thisText){
			return thisText.TextKey;
		}
	}
}
