/*
 * Reveals a TextMeshPro text character by character and runs effects written as link IDs in its
 * markup. DialogTextUpdate sets the text and parses every link ID into TextEventOld entries;
 * callers then feed DialogProgress a growing character count, which handles page breaks and fires
 * each event whose start index has been reached by looking its name up among this class's effect
 * methods. Effects with a duration are kept as enumerators keyed by event ID and stepped once per
 * Update, while the typing sound is throttled by the speaker's delay. _characterProgress,
 * _activePage and _blockEventTrigger are shared by all of these steps, and _text and _parentDialog
 * come from Init, which Start calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using FMODUnity;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;


/// <summary>
/// Runs in edit mode as well; outside play mode TryToPlaySound hands sound paths to OnEditorSound
/// instead of FMOD.
/// </summary>
[ExecuteInEditMode]
public class DialogTextDisplay : MonoBehaviour{

	/// <summary>
	/// Running effects as (event ID, enumerator) pairs; Update steps them by hand instead of
	/// through StartCoroutine, and ResetTextIndexes drops them all.
	/// </summary>
	private List<KeyValuePair<string, IEnumerator>> _persistentEventsList = new List<KeyValuePair<string, IEnumerator>>();

	/// <summary>
	/// Receives sound event paths when the application is not playing.
	/// </summary>
	public static Action<string> OnEditorSound;
	private TextMeshProUGUI _text;
	private DialogInstance _parentDialog;
	private DialogLine _activeDialogLine;

	/// <summary>
	/// Multicast delegate holding every effect method; its invocation list and the matching method
	/// names, filled by PopulateInvocationList, share indexes so a link name maps to a method.
	/// </summary>
	private Action<TextEventOld> _linkableFunctions;
	private Delegate[] _linkableFunctionsList;
	private string[] _linkableFunctionNames;

	/// <summary>
	/// Parsed link events not yet fired; ProcessEvents removes each one once its method runs.
	/// </summary>
	private List<TextEventOld> _activeTextEvents;

	
	/// <summary>
	/// Copy of the text's vertex data; Shake and Floating rebuild each character from it every
	/// step, so their offsets do not add up from frame to frame.
	/// </summary>
	private TMP_MeshInfo[] _textCachedMeshInfo;
	/// <summary>
	/// Set when this text's mesh changes so the copy above is taken again on the next effect step.
	/// </summary>
	private bool _needCacheUpdate;
	private int _characterProgress;
	private int _previousVisibleCharacters;
	private float _previousTypingSoundTimeStamp;
	private int _typingEventIndex;
	/// <summary>
	/// Minimum real-time gap, in seconds, between two typing sounds.
	/// </summary>
	private float _typingDelay;
	/// <summary>
	/// True while a Pause effect runs; it stops event firing and typing sounds.
	/// </summary>
	private bool _blockEventTrigger;

	private bool _isInit;
	
	private TMP_FontAsset _startingFont;

	/// <summary>
	/// Cleared by each DialogProgress call; while true, Pause events are not started.
	/// </summary>
	[HideInInspector]
	public bool EndLineSkip;
	
	private void Start() {
		Init();
	}

	/// <summary>
	/// Runs its body only once thanks to _isInit, so callers can run it before Start. The starting
	/// font is kept so ProcessTypingSound can fall back to it.
	/// </summary>
	public void Init() {
		if(_isInit){
			return;
		}
		
		_text = GetComponentInChildren<TextMeshProUGUI>();
		_startingFont = _text.font;
		_parentDialog = GetComponentInParent<DialogInstance>();
		AddLinkableFunctions();
		_isInit = true;
	}

	/// <summary>
	/// Walks backwards so RemoveAt does not skip the entry after a finished one.
	/// </summary>
	private void Update() {
		for(int i = _persistentEventsList.Count - 1; i >= 0; i--){
			if(!_persistentEventsList[i].Value.MoveNext()) {
				_persistentEventsList.RemoveAt(i);
			}
		}
	}

	private void OnEnable() {
		TMPro_EventManager.TEXT_CHANGED_EVENT.Add(TMP_TextUpdate);
	}
	private void OnDisable() {
		TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(TMP_TextUpdate);
	}

	/// <summary>
	/// The TMP event fires for every text object, so only this one's changes mark the cache stale;
	/// Update runs at once so effects are laid over the rebuilt mesh.
	/// </summary>
	private void TMP_TextUpdate(UnityEngine.Object obj){
		if(obj == _text){
			_needCacheUpdate = true;
			Update();
		}
	}

	[ContextMenu("Force Update linkableFunctions")]
	private void AddLinkableFunctions(){
		_linkableFunctions = null;
		_linkableFunctions += Test;
		_linkableFunctions += Shake;
		_linkableFunctions += Rainbow;
		_linkableFunctions += Floating;
		_linkableFunctions += EventTrigger;
		_linkableFunctions += PlaySound;
		_linkableFunctions += TypingSound;
		_linkableFunctions += BoxShake;
		_linkableFunctions += Block;
		_linkableFunctions += Pause;

		PopulateInvocationList();
	}

	private void PopulateInvocationList(){
		_linkableFunctionsList = _linkableFunctions.GetInvocationList();
		_linkableFunctionNames = new string[_linkableFunctionsList.Length];
		for(int i = 0; i < _linkableFunctionsList.Length; i++){
			_linkableFunctionNames[i] = _linkableFunctionsList[i].Method.Name;
		}
	}

	/// <summary>
	/// Unlike Init, falls back to a TextMeshProUGUI on this object only and does nothing if none is
	/// found. The typing delay resets to the speaker's default when a line and speaker are set, and
	/// the new text is parsed for events straight away.
	/// </summary>
	public void DialogTextUpdate(DialogLine targetLine, string newText){
		if(_text == null){
			_text = GetComponent<TextMeshProUGUI>();
			if(_text == null){
				return;
			}
		}
		_activeDialogLine = targetLine;
		_typingDelay = _activeDialogLine?.Speaker?.DefaultSoundDelay ?? _typingDelay;
		_text.text = newText;
		_blockEventTrigger = false;
		RefreshTextEvents();
	}

	/// <summary>
	/// The this == null test uses Unity's equality, so a destroyed component returns here.
	/// Everything goes back to the first character of page 1 and running effects are dropped; the
	/// parsed events are left as they are.
	/// </summary>
	public void ResetTextIndexes(){
		if(this == null){
			return;
		}
		if(_text == null){
			_text = GetComponent<TextMeshProUGUI>();
		}
		_text.maxVisibleCharacters = 0;
		_previousVisibleCharacters = 0;
		_characterProgress = 0;
		_previousTypingSoundTimeStamp = 0;
		_typingEventIndex = 0;
		if(_activeDialogLine != null){
			_typingDelay = _activeDialogLine?.Speaker?.DefaultSoundDelay ?? _typingDelay;
		}

		_activePage = 1;
		_persistentEventsList?.Clear();
		ApplyActivePage();
		OnTextReset();
	}

	
	/// <summary>
	/// Jumps straight to a count without firing events, and stamps the typing-sound clock so no
	/// sound plays at once. IsNewPage(true) moves _activePage to the page of the last visible
	/// character even backwards, but the page is only pushed to the text when it moved forward.
	/// </summary>
	public void SetTextCharacterCount(int characterCount, bool switchPage = true){
		_characterProgress = characterCount;
		_text.maxVisibleCharacters = characterCount;
		_previousVisibleCharacters = characterCount;
		_previousTypingSoundTimeStamp = Time.realtimeSinceStartup;
		if(switchPage && IsNewPage(true)){
			ApplyActivePage();
		}
	}

	/// <summary>
	/// Counts are clamped to [0, characterCount]; events fire only when the count grows, and only
	/// through OnCharacterDisplayed.
	/// </summary>
	public void DialogProgress(DialogLine targetLine, int newCharacter){
		if(_text == null || _text.textInfo == null){
			return;
		}
		_characterProgress = Mathf.Clamp(newCharacter, 0, _text.textInfo.characterCount);
		int difCharacter = _characterProgress - _previousVisibleCharacters;

		// Crossing into a later page stops the reveal at the end of the previous page. Example:
		// page 2 starts at character 100 and the count jumps from 95 to 103; IsNewPage sets
		// _activePage to 2, and the count becomes 100 - 1 = 99, pushed back through the parent
		// without another page check.
		if(IsNewPage() && difCharacter != 0){
			_parentDialog.StopTextDisplay();
			_characterProgress = _text.textInfo.pageInfo[Mathf.Max(0, _activePage - 1)].firstCharacterIndex - 1;
			_parentDialog.SetCharacterCount(_characterProgress, false);
			return;
		}
		ApplyActivePage();
		
		if(difCharacter != 0){
			if(difCharacter > 0){
				OnCharacterDisplayed(_previousVisibleCharacters, difCharacter);
			}
			else{
				OnCharacterRemoved(_previousVisibleCharacters, difCharacter);
			}
		}
		_previousVisibleCharacters = _characterProgress;
		EndLineSkip = false;
	}
	
	/// <summary>
	/// Finds the 1-based page of the last visible character (index count - 1, at least 0) and
	/// returns whether it lies past the page shown before the call. It also advances _activePage,
	/// or sets it outright when forced, so calling it is not read-only.
	/// </summary>
	public bool IsNewPage(bool forcePageUpdate = false){
		int newPage = _text.textInfo.characterInfo[Mathf.Max(_characterProgress - 1, 0)].pageNumber + 1;
		int oldPage = _activePage;
		if(newPage > _activePage | forcePageUpdate){
			_activePage = newPage;
		}
		return newPage > oldPage;
	}

	/// <summary>
	/// 1-based, matching TMP's pageToDisplay.
	/// </summary>
	private int _activePage = 1;
	public void ApplyActivePage(){
		_text.maxVisibleCharacters = _characterProgress;
		_text.pageToDisplay = _activePage;
	}

	private void OnCharacterDisplayed(int previousDisplayedIndex, int numberOfNewCharacters){
		if(!_blockEventTrigger){
			ProcessEvents();
			ProcessTypingSound();
		}
	}
	
	private void OnCharacterRemoved(int previousDisplayedIndex, int numberOfCharacterRemoved){
		
	}

	private void OnTextReset(){
		
	}

	private void TryToPlaySound(string soundEvent){
		if (string.IsNullOrWhiteSpace(soundEvent))
		{
			return;
		}
		if(Application.isPlaying){
			RuntimeManager.PlayOneShot(soundEvent);
		} else {
			OnEditorSound?.Invoke(soundEvent);
		}
	}
	/// <summary>
	/// At most one sound per _typingDelay of real time: with 0.05 and ten characters shown in one
	/// frame, one sound plays. An index of -1 mutes the sound, and an index outside the speaker's
	/// list logs a warning and plays nothing. Each sound also switches the font to its entry's font
	/// or back to the starting one.
	/// </summary>
	private void ProcessTypingSound(){
		if(Time.realtimeSinceStartup - _previousTypingSoundTimeStamp >= _typingDelay && !_blockEventTrigger){
			_previousTypingSoundTimeStamp = Time.realtimeSinceStartup;
			if(_activeDialogLine?.Speaker != null && _typingEventIndex != -1){
				if(_activeDialogLine.Speaker.TypingSoundEvents.Length == 0){
					Debug.LogWarningFormat(_activeDialogLine.Speaker, "No typing sound event defined for Speaker \"{0}\"", _activeDialogLine.Speaker.NameKey);
					return;
				}
				if(Mathf.Clamp(_typingEventIndex, 0, _activeDialogLine.Speaker.TypingSoundEvents.Length - 1) != _typingEventIndex){
					Debug.LogWarning("Typing sound index is clamped to => " + Mathf.Clamp(_typingEventIndex,
						0, _activeDialogLine.Speaker.TypingSoundEvents.Length - 1));
					return;
				}
				DialogSpeaker.TypingData data = _activeDialogLine.Speaker.TypingSoundEvents[
					Mathf.Clamp(_typingEventIndex,
						0, _activeDialogLine.Speaker.TypingSoundEvents.Length)];

				TryToPlaySound(data.TypingSound);
				_text.font = data.TypingFont ?? _startingFont;
			}
		}
	}

	/// <summary>
	/// Reused buffer so fired events are removed after the loop instead of while it indexes the
	/// list.
	/// </summary>
	private List<TextEventOld> tempEventsToRemove = new List<TextEventOld>();

	/// <summary>
	/// Runs the event check without the _blockEventTrigger test OnCharacterDisplayed makes first;
	/// the loop below still stops on it.
	/// </summary>
	public void ForceProcessEvents(){
		ProcessEvents();
	}

	private void ProcessEvents(){
		if(_activeTextEvents == null){
			RefreshTextEvents();
		}

		// Events fire only when the parent dialog allows them; a missing parent counts as not
		// allowed.
		if(!(_parentDialog?.AllowEvents ?? false)){
			Debug.Log("Blocking event triggers");
			return;
		}

		// The loop stops as soon as a fired event sets _blockEventTrigger, as Pause does during
		// its first step, so later events wait for the next call. An event whose name matches no
		// method stays and warns on every call.
		for (int i = 0; i < _activeTextEvents.Count && !_blockEventTrigger; i++)
		{
			if(_characterProgress >= _activeTextEvents[i].minEventIndex){
				if(TryToActivateEvent(_activeTextEvents[i])){
					tempEventsToRemove.Add(_activeTextEvents[i]);
				}
				else{
					Debug.LogWarning("No linked function found with name => " + _activeTextEvents[i].MethodName);
				}
			}
		}

		for (int i = 0; i < tempEventsToRemove.Count; i++)
		{
			if(_activeTextEvents.Contains(tempEventsToRemove[i])){
				_activeTextEvents.Remove(tempEventsToRemove[i]);
			}
		}
		tempEventsToRemove.Clear();
	}

	/// <summary>
	/// Names that match no effect method are retried as EventTrigger with the name as argument:
	/// "Shake(2)+Open" runs Shake with 2, then EventTrigger(Open). Events parsed here have start
	/// and end index 0.
	/// </summary>
	public void LaunchTargetEvent(string eventString){
		TextEventOld[] events = ParseStringToEventObj(eventString);
		for (int i = 0; i < events.Length; i++)
		{
			if(TryToActivateEvent(events[i])){
				Debug.Log(string.Format("Launched => {0}", events[i]));
			}
			else if(TryToActivateEvent(ParseStringToEventObj($"EventTrigger({events[i].MethodName})")[0])){
				
			}
			else{
				Debug.LogError(string.Format("Failed to launch event => {0}", events[i]));
			}
		}
	}

	/// <summary>
	/// With one page this is the character count, otherwise the last character index of the shown
	/// page: 50 characters on one page give 50, and a first page ending at index 99 gives 99.
	/// </summary>
	public int GetEndOfPageCharacterIndex()
	{
		if(_text.textInfo.pageCount == 1){
			return _text.textInfo.characterCount;
		}

		return _text.textInfo.pageInfo[_activePage - 1].lastCharacterIndex;
	}
	
	/// <summary>
	/// Builds the lookup on first use if it is missing. The match is exact and case-sensitive, and
	/// only the first method with that name is called.
	/// </summary>
	private bool TryToActivateEvent(TextEventOld newEvent){
		if(_linkableFunctions == null){
			AddLinkableFunctions();
		}
		int functionIndex = Array.IndexOf(_linkableFunctionNames, newEvent.MethodName);
		if(functionIndex != -1){
			((Action<TextEventOld>)_linkableFunctionsList[functionIndex]).Invoke(newEvent);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Missing parameters come back as an empty string, which fails the TryParse calls so each
	/// effect falls back to its default.
	/// </summary>
	private string TryAccessParam(string[] targetArray, int index){
		if(targetArray == null){
			return "";
		}
		if(index >= targetArray.Length){
			return "";
		}
		return targetArray[index];
	}
	
	/// <summary>
	/// ForceMeshUpdate fills textInfo.linkInfo for the current text. Only links starting at or
	/// after the current count are kept: with the count at 10, a link starting at 5 is dropped and
	/// one starting at 10 is kept.
	/// </summary>
	private void RefreshTextEvents(){
		TextMeshProUGUI tmp = _text ?? GetComponentInChildren<TextMeshProUGUI>();
		if(tmp == null || tmp.textInfo == null){
			return;
		}
		tmp.ForceMeshUpdate(true, true);
		if(_activeTextEvents == null){
			_activeTextEvents = new List<TextEventOld>();
		}
		else{
			_activeTextEvents.Clear();			
		}
		
		for(int i = 0; i < tmp.textInfo.linkCount; i++){
			if(_characterProgress <= tmp.textInfo.linkInfo[i].linkTextfirstCharacterIndex)
				_activeTextEvents.AddRange(ParseStringToEventObj(tmp.textInfo.linkInfo[i].GetLinkID(),
					tmp.textInfo.linkInfo[i]));
		}
	}

	/// <summary>
	/// Splits a link ID like "Shake(2, 0.5)+Rainbow" into {"Shake", "2, 0.5"} and {"Rainbow", ""};
	/// semicolons and closing brackets are removed. A part with more than one opening bracket keeps
	/// only its name, and empty names are logged and skipped.
	/// </summary>
	private List<string[]> ParseEventFromString(string eventString){
		string[] allEvents = eventString.Replace(";", string.Empty).Split(new[] {'+'});
		string[] currentEvent;
		List<string[]> output = new List<string[]>();

		for (int i = 0; i < allEvents.Length; i++)
		{
			allEvents[i] = allEvents[i].Trim();
			currentEvent = allEvents[i].Split(new[] {'('});
			currentEvent[0] = currentEvent[0].Trim();
			if(currentEvent.Length == 2){
				currentEvent[1] = currentEvent[1].Replace(")", "").Trim();
			}
			else{
				currentEvent = new[] {currentEvent[0], ""};
			}

			if(string.IsNullOrWhiteSpace(currentEvent[0])){
				Debug.LogError("<color=#C44>Link with no ID detected!</color> This can happen if you have a link inside another link, which is not supported by textmeshpro!\n");
			}else{
				output.Add(currentEvent);
			}
		}

		return output;
	}

	private TextEventOld[] ParseStringToEventObj(string eventString){
		return ParseStringToEventObj(eventString, new TMP_LinkInfo{linkTextfirstCharacterIndex= 0, linkTextLength = 0});
	}
	/// <summary>
	/// Every event from one link covers the same range, from the link's first character up to first
	/// plus length. Parameters split on commas without trimming, and the number parsers used later
	/// accept the leading spaces; no parameters give one empty string.
	/// </summary>
	private TextEventOld[] ParseStringToEventObj(string eventString, TMP_LinkInfo linkInfo){
		List<string[]> parsedString = ParseEventFromString(eventString);

		TextEventOld[] output = new TextEventOld[parsedString.Count];
		for (int i = 0; i < parsedString.Count; i++){
			output[i] = new TextEventOld{
				minEventIndex = linkInfo.linkTextfirstCharacterIndex,
				maxEventIndex = linkInfo.linkTextfirstCharacterIndex + linkInfo.linkTextLength,
				MethodName = parsedString[i][0],
				Parameters = parsedString[i][1].Split(new[] {','})
			};
		}

		return output;
	}
	
	
	//================================================================ TEXT EFFECTS
	
	private void Test(TextEventOld txtEvent){
		Debug.LogFormat("{0} / {1} / {2} / {3}",txtEvent.minEventIndex, txtEvent.maxEventIndex, txtEvent.MethodName, string.Join(" ", txtEvent.Parameters));
	}

	private void PlaySound(TextEventOld txtEvent){
		TryToPlaySound(TryAccessParam(txtEvent.Parameters, 0));
	}

	/// <summary>
	/// A numeric argument goes to every AnimationTrigger on this object or its parents, inactive
	/// ones included; any other text goes to AnimationTriggerName components by name.
	/// </summary>
	private void EventTrigger(TextEventOld txtEvent){
		int value;
		string argument = TryAccessParam(txtEvent.Parameters, 0);
		if(Int32.TryParse(argument, out value)){
			AnimationTrigger[] list = GetComponentsInParent<AnimationTrigger>(true);
			foreach(AnimationTrigger t in list){
				t.TriggerEvent(value);
			}
		} else{
			AnimationTriggerName[] list = GetComponentsInParent<AnimationTriggerName>(true);
			foreach(AnimationTriggerName t in list){
				t.TriggerEvent(argument);
			}
		}
	}

	/// <summary>
	/// Parameters are the speaker's typing-sound index (default 0, -1 mutes) and the delay (default
	/// 0.1), parsed with the invariant culture so "0.08" reads the same in any locale.
	/// </summary>
	private void TypingSound(TextEventOld txtEvent){
		_typingEventIndex = int.TryParse(TryAccessParam(txtEvent.Parameters, 0), out _typingEventIndex) ? _typingEventIndex : 0;
		_typingDelay = float.TryParse(TryAccessParam(txtEvent.Parameters, 1), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _typingDelay) ? _typingDelay : 0.1f;
	}

	private void BoxShake(TextEventOld txtEvent){
		_parentDialog.Shake(TryAccessParam(txtEvent.Parameters, 0));
	}

	/// <summary>
	/// Reveals the whole link at once by setting the parent's count to its end, then picks a
	/// typing-sound index as TypingSound does.
	/// </summary>
	private void Block(TextEventOld txtEvent){
		_parentDialog.SetCharacterCount(txtEvent.maxEventIndex, true);
		_typingEventIndex = int.TryParse(TryAccessParam(txtEvent.Parameters, 0), out _typingEventIndex) ? _typingEventIndex : 0;
	}

	//================================================================ DURATION EFFECTS
	
	private void TryToAddPersistentEvent(Func<TextEventOld, IEnumerator> newCoroutine, TextEventOld param){
		for(int i = 0; i < _persistentEventsList.Count; i++){
			if(_persistentEventsList[i].Key == param.ID){
				return;
			}
		}
		_persistentEventsList.Add(new KeyValuePair<string, IEnumerator>(param.ID, newCoroutine(param)));
		_persistentEventsList.Last().Value.MoveNext();
	}
	private void Shake(TextEventOld txtEvent){
		TryToAddPersistentEvent(Shake_Enumerator, txtEvent);
	}
	/// <summary>
	/// Parameters are intensity (default 1) and duration in seconds (default -1, endless);
	/// intensity 0 ends it at once.
	/// </summary>
	private IEnumerator Shake_Enumerator(TextEventOld txtEvent){

		if(!Single.TryParse(TryAccessParam(txtEvent.Parameters, 0), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float intensity)){
			intensity = 1f;
		}

		if(!Single.TryParse(TryAccessParam(txtEvent.Parameters, 1), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float timeShake)){
			timeShake = -1f;
		}

		TMP_TextInfo textInfo = _text.textInfo;
		float timeStampStart = Time.time;
		while(intensity != 0f && (timeShake == -1f || Time.time - timeStampStart < timeShake)){
			if(_needCacheUpdate){
				_textCachedMeshInfo = _text.textInfo.CopyMeshInfoVertexData();
				_needCacheUpdate = false;
			}

			int eventMinIndex = txtEvent.minEventIndex;
			int eventMaxIndex = txtEvent.maxEventIndex;
			int characterCount = _characterProgress;
			if(characterCount <= eventMinIndex){
				// Update steps this enumerator by hand, so the yielded wait is not honored; the
				// check simply runs again on the next step.
				yield return new WaitForSeconds(0.1f);
				continue;
			}

			// Only visible characters from the link start up to the current count move.
			for(int i = eventMinIndex; i < Mathf.Min(eventMaxIndex, characterCount); i++){
				if(!textInfo.characterInfo[i].isVisible){
					continue;
				}

				int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
				int vertexIndex = textInfo.characterInfo[i].vertexIndex;
				Vector3[] sourceVertices = _textCachedMeshInfo[materialIndex].vertices;
				// Centre of the quad from two opposite corners, with z dropped; corners are moved
				// relative to it, offset, then moved back.
				Vector3 charOffset = (Vector2) (sourceVertices[vertexIndex] + sourceVertices[vertexIndex + 2]) / 2f;
				Vector3[] destinationVertices = textInfo.meshInfo[materialIndex].vertices;
				destinationVertices[vertexIndex] = sourceVertices[vertexIndex] - charOffset;
				destinationVertices[vertexIndex + 1] = sourceVertices[vertexIndex + 1] - charOffset;
				destinationVertices[vertexIndex + 2] = sourceVertices[vertexIndex + 2] - charOffset;
				destinationVertices[vertexIndex + 3] = sourceVertices[vertexIndex + 3] - charOffset;

				Matrix4x4 matrix;
				if(timeShake == -1f){
					matrix = Matrix4x4.TRS(
						Random.insideUnitCircle * intensity,
						Quaternion.identity,
						Vector3.one);
				} else{
					// A timed shake scales the offset by one minus Curves.LogCurve at the elapsed
					// fraction of the duration.
					matrix = Matrix4x4.TRS(
						Random.insideUnitCircle * (1f - Curves.LogCurve.Evaluate((Time.time - timeStampStart) / timeShake)) * intensity,
						Quaternion.identity,
						Vector3.one);
				}

				destinationVertices[vertexIndex] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex]);
				destinationVertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 1]);
				destinationVertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 2]);
				destinationVertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 3]);

				destinationVertices[vertexIndex] += charOffset;
				destinationVertices[vertexIndex + 1] += charOffset;
				destinationVertices[vertexIndex + 2] += charOffset;
				destinationVertices[vertexIndex + 3] += charOffset;
			}

			_text.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);

			yield return null;
		}
	}

	private void Rainbow(TextEventOld txtEvent){
		TryToAddPersistentEvent(Rainbow_Enumerator, txtEvent);
	}
	/// <summary>
	/// Parameters are speed (default 1) and hue step per character (default 0.05). Colours are
	/// written straight into the mesh, so no cached copy is needed, and it runs until the effects
	/// are cleared.
	/// </summary>
	private IEnumerator Rainbow_Enumerator(TextEventOld txtEvent){
		
		if(!Single.TryParse(TryAccessParam(txtEvent.Parameters, 0), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float speed)){
			speed = 1f;
		}
		if(!Single.TryParse(TryAccessParam(txtEvent.Parameters, 1), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float characterOffset)){
			characterOffset = 0.05f;
		}
		
		TMP_TextInfo textInfo = _text.textInfo;

		while(true){
			int eventMinIndex = txtEvent.minEventIndex;
			int eventMaxIndex = txtEvent.maxEventIndex;
			int characterCount = _characterProgress;
			if(characterCount <= eventMinIndex){
				yield return new WaitForSeconds(0.05f);
				continue;
			}

			for(int i = eventMinIndex; i < Mathf.Min(eventMaxIndex, characterCount); i++){
				if(!textInfo.characterInfo[i].isVisible){
					continue;
				}

				int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
				int vertexIndex = textInfo.characterInfo[i].vertexIndex;
				Color32[] redColors = textInfo.meshInfo[materialIndex].colors32;
				// Example with speed 1 and step 0.05 at time 0: character 10 gets hue 0.5 on one
				// edge and, from i - 2, hue 0.4 on the other.
				Color clrTopLeft = Color.HSVToRGB(Mathf.PingPong(-speed * Time.time + characterOffset * i, 1f), 1f, 1f);
				Color clrBottumLeft = Color.HSVToRGB(Mathf.PingPong(-speed * Time.time + characterOffset * (i - 2), 1f), 1f, 1f);

				redColors[vertexIndex] = clrTopLeft;
				redColors[vertexIndex + 1] = clrBottumLeft;
				redColors[vertexIndex + 2] = clrBottumLeft;
				redColors[vertexIndex + 3] = clrTopLeft;
			}

			_text.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

			yield return null;
		}			
	}

	private void Floating(TextEventOld txtEvent){
		TryToAddPersistentEvent(Floating_Enumerator, txtEvent);
	}
	/// <summary>
	/// Parameters are intensity (default 0.7), speed (default 1) and phase step per character
	/// (default 0.7).
	/// </summary>
	private IEnumerator Floating_Enumerator(TextEventOld txtEvent){
		
		if(!Single.TryParse(TryAccessParam(txtEvent.Parameters, 0), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float intensity)){
			intensity = .7f;
		}
		if(!Single.TryParse(TryAccessParam(txtEvent.Parameters, 1), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float speed)){
			speed = 1f;
		}
		if(!Single.TryParse(TryAccessParam(txtEvent.Parameters, 2), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float offset)){
			offset = .7f;
		}

		TMP_TextInfo textInfo = _text.textInfo;

		while(true){
			if(_needCacheUpdate){
				_textCachedMeshInfo = _text.textInfo.CopyMeshInfoVertexData();
				_needCacheUpdate = false;
			}

			int eventMinIndex = txtEvent.minEventIndex;
			int eventMaxIndex = txtEvent.maxEventIndex;
			int characterCount = _characterProgress;
			if(characterCount <= eventMinIndex){
				yield return new WaitForSeconds(0.1f);
				continue;
			}

			for(int i = eventMinIndex; i < Mathf.Min(eventMaxIndex, characterCount); i++){
				if(!textInfo.characterInfo[i].isVisible){
					continue;
				}

				int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
				int vertexIndex = textInfo.characterInfo[i].vertexIndex;
				Vector3[] sourceVertices = _textCachedMeshInfo[materialIndex].vertices;
				Vector3[] destinationVertices = textInfo.meshInfo[materialIndex].vertices;
				destinationVertices[vertexIndex] = sourceVertices[vertexIndex];
				destinationVertices[vertexIndex + 1] = sourceVertices[vertexIndex + 1];
				destinationVertices[vertexIndex + 2] = sourceVertices[vertexIndex + 2];
				destinationVertices[vertexIndex + 3] = sourceVertices[vertexIndex + 3];

				// Vertical offset of 3 × intensity × sin((-3t + i × step) × speed): the default
				// intensity gives at most 2.1 units, and neighbours differ in phase by step ×
				// speed.
				Matrix4x4 matrix = Matrix4x4.TRS(
					3 * Vector3.up *
					Mathf.Sin((-3f * Time.time + i * offset) * speed) * intensity,
					Quaternion.identity,
					Vector3.one);

				destinationVertices[vertexIndex] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex]);
				destinationVertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 1]);
				destinationVertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 2]);
				destinationVertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(destinationVertices[vertexIndex + 3]);
			}

			_text.UpdateVertexData(TMP_VertexDataUpdateFlags.Vertices);

			yield return null;
		}
	}

	/// <summary>
	/// Not started while EndLineSkip is set.
	/// </summary>
	public void Pause(TextEventOld txtEvent){
		if(!EndLineSkip){
			TryToAddPersistentEvent(Pause_Enumerator, txtEvent);
		}
	}
	
	/// <summary>
	/// Waits in real time (default 0.5 s), so Time.timeScale has no effect. Its first step freezes
	/// the parent at the link start and blocks events; the end undoes this and resumes display.
	/// </summary>
	public IEnumerator Pause_Enumerator(TextEventOld txtEvent){

		float timeStampStart = Time.realtimeSinceStartup;

		if(!Single.TryParse(TryAccessParam(txtEvent.Parameters, 0), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float timeToWait)){
			timeToWait = 0.5f;
		}

		_blockEventTrigger = true;
		_parentDialog.SetCharacterCount(txtEvent.minEventIndex, true);
		_parentDialog.StopTextDisplay();
		_parentDialog.IsPaused = true;

		while(Time.realtimeSinceStartup - timeStampStart < timeToWait){
			yield return null;
		}

		_parentDialog.IsPaused = false;

		int index = _activeTextEvents.IndexOf(txtEvent);
		if(index != -1){
			_activeTextEvents.RemoveAt(index);
		}
		_blockEventTrigger = false;
		
		_parentDialog.ResumeTextDisplay();
	}

	private void OnDestroy(){
		
	}
}

/// <summary>
/// One parsed link call: method name, parameters and the character range it covers.
/// </summary>
public class TextEventOld{
	public int minEventIndex;
	public int maxEventIndex;
	public string MethodName;
	public string[] Parameters;

	/// <summary>
	/// ID is "name-min-max", e.g. "Shake-12-20"; parameters are left out, so Shake(1) and Shake(3)
	/// on the same range count as one running effect.
	/// </summary>
	public string ID => ToString();

	public override string ToString(){
		return String.Join("-", MethodName, minEventIndex, maxEventIndex);
	}
}
