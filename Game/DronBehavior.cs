/*
 * Drives a dialogue drone. Start binds its DialogSpeaker to Body, subscribes to facial-expression
 * changes and records the start position as home. LateUpdate sets the face animator's IsSpeaking
 * from the dialogue, or from a forced flag outside dialogue. MoveTo stores the start, target,
 * start time, speed multiplier and curve. FixedUpdate then eases the position along the curve
 * until the curve's last key is passed, and a time stamp of -1 means no move is running.
 */
using UnityEngine;

public class DronBehavior : MonoBehaviour {
	private float _moveTimeStamp = -1;
    
    public DialogSpeaker DialogSpeakerSelf;
    public Transform Body;
    private LookAtLerp _lookAtLerp;

    public Animator FaceAnimator;
    public AnimationCurve MoveCurveDefault;
    
    private Vector3 _defaultPosition;
    private Vector3 _moveStartPosition;
    private Vector3 _moveTargetPosition;
    
    private float _moveTimeMultiplier;
    private AnimationCurve _moveAnimationCurve;
    
    private bool _isForcingTalk;

    private void Awake() {
    }

    private void Start() {
        _lookAtLerp = GetComponentInChildren<LookAtLerp>(true);
        
        DialogSpeakerSelf.SpeakerRef = Body;
        DialogSpeakerSelf.OnFacialExpressionChange += SetFacialExpression;

        // Home position used by every ReturnToBasePosition overload; it is captured once, so later
        // moves do not change it.
        _defaultPosition = transform.position;
    }

    private void LateUpdate() {
        if (DialogSpeakerSelf.IsInDialog) {
            FaceAnimator.SetBool("IsSpeaking", DialogSpeakerSelf.IsSpeaking);
        }
        else {
            FaceAnimator.SetBool("IsSpeaking", _isForcingTalk);
        }
    }

    private void FixedUpdate() {
        ProcessMove();
    }

    private void ProcessMove() {
        if (_moveTimeStamp != -1) { // if timestamp is equal Default value, ignore
            // LerpUnclamped lets curve values below 0 or above 1 overshoot the start or target.
            // Example: a multiplier of 2 plays a curve whose last key is at 1 in half a second.
            transform.position = Vector3.LerpUnclamped(_moveStartPosition, _moveTargetPosition, _moveAnimationCurve.Evaluate((Time.time - _moveTimeStamp) * _moveTimeMultiplier));// apply position/move using keys

            // The check runs after the position is set, so the last applied frame is evaluated
            // just past the final key.
            if (_moveAnimationCurve.keys.Last().time < (Time.time - _moveTimeStamp) * _moveTimeMultiplier) {
                _moveTimeStamp = -1;
            }
        }
    }

    public void ForceTalking(int isTalking) {
        // Any non-zero value turns forced talking on.
        _isForcingTalk = isTalking == 0 ? false : true;
    }
    
    public void ForceLookAt(Transform target) {
        _lookAtLerp.enabled = true;
        _lookAtLerp.Target = target;
    }

    public void StopLookAt() {
        _lookAtLerp.enabled = false;
    }

    public void SetFacialExpression(FacialExpression facialExpression) {
        if(Body == null)
            return;

        // If no animator was assigned, the first one found under Body is used and cached.
        if (FaceAnimator == null) {
            FaceAnimator = Body.GetComponentInChildren<Animator>();
        }

        FaceAnimator?.SetTrigger(facialExpression.ToString());
    }

    public void ReturnToBasePosition() {
        MoveTo(_defaultPosition,1, MoveCurveDefault);
    }
    
    public void ReturnToBasePosition(float timeMultiplier) {
    	MoveTo(_defaultPosition, timeMultiplier, MoveCurveDefault);
    }
    
    public void ReturnToBasePosition(AnimationCurve moveCurve) {
    	MoveTo(_defaultPosition, 1, moveCurve);
    }
    
    public void ReturnToBasePosition(float timeMultiplier, AnimationCurve moveCurve) {
    	MoveTo(_defaultPosition, timeMultiplier, moveCurve);
    }
    
    public void MoveTo(Vector3 position) {
    	MoveTo(position, 1, MoveCurveDefault);
    }
    
    public void MoveTo(Vector3 position, float timeMultiplier) {
    	MoveTo(position, timeMultiplier, MoveCurveDefault);
    }
    
    public void MoveTo(Vector3 position, float timeMultiplier, AnimationCurve moveCurve) {
        _moveStartPosition = transform.position;
        _moveTargetPosition = position;
        _moveTimeStamp = Time.time;
        _moveTimeMultiplier = timeMultiplier;
        _moveAnimationCurve = moveCurve;
    }
    
    public void StopMove() {
    	_moveTimeStamp = -1;
    }

    private void OnDestroy() {
        // Unsubscribes so the speaker no longer calls into a destroyed drone.
        if (DialogSpeakerSelf != null) {
            DialogSpeakerSelf.OnFacialExpressionChange -= SetFacialExpression;
        }
    }
}
