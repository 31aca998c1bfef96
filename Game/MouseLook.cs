/*
 * Turns a character horizontally and its camera vertically from Rewired look axes, plus optional
 * gyroscope tilt, each time LookRotation is called. Sensitivity, inversion and the mouse pitch
 * limit come from OptionManager's loaded data, and gamepad input gets smoothing and a slowdown
 * tied to time scale. Each call adds a rotation to the current local rotations, then clamps camera
 * pitch around X.
 */
using System;
using Rewired;
using UnityEngine;

[Serializable]
public class MouseLook
{
    public bool clampVerticalRotation = true;
    public Vector2 RotationClampGamePad = new Vector2(-100f, 100f);
    private Vector2 RotationClampMouse = new Vector2(-120f, 120f);

    private Vector2 ActiveXRotationClamp;
    public bool lockCursor = true;

    private float _sensiMultiplier = 1f;
    private float _accelerationMultiplier = 1f;

    private Quaternion m_CharacterTargetRot;
    private Quaternion m_CameraTargetRot;
    
    // GyroscopeControl
    private float _maxGyroAngleX = 60;
    private float _maxGyroAngleY = 60;
    private float _maxGyroAngleZ = 60;

    private Player _targetRewiredPlayer;

    private Vector2 _rotationAmount;
    private Vector3 _tempGyroVector;
    public void LookRotation(Transform character, Transform camera)
    {
        if (_targetRewiredPlayer == null)
        {
            _targetRewiredPlayer = ReInput.players.GetPlayer("Player");
        }

        if (OptionManager.GameDataIsLoaded)
        {
            // A stored maximum angle of 0 is treated as unset and replaced with 120 degrees in the
            // loaded data.
            if (OptionManager.GameDataLoaded.CameraMaxAngle == 0f)
            {
                OptionManager.GameDataLoaded.CameraMaxAngle = 120f;
            }

            RotationClampMouse.Set(-(OptionManager.GameDataLoaded.CameraMaxAngle), OptionManager.GameDataLoaded.CameraMaxAngle);
        }

        // Nothing rotates until Rewired reports some controller as last active.
        if (_targetRewiredPlayer.controllers.GetLastActiveController() == null)
        {
            return;
        }

        ActiveXRotationClamp =  _targetRewiredPlayer.controllers.GetLastActiveController().type == ControllerType.Joystick ? RotationClampGamePad : RotationClampMouse;

        if (_targetRewiredPlayer.controllers.GetLastActiveController().type == ControllerType.Joystick)
        {
            // Gamepad look slows with time scale: at a time scale of 0.5 the multiplier is 0.6,
            // and it is 0.2 when time is stopped.
            _sensiMultiplier = 1f * Mathf.Lerp(.2f, 1f, Time.timeScale);
            // At 0.5 the rotation amounts below move halfway toward the new input each call,
            // smoothing gamepad look; mouse input at 1 is used directly.
            _accelerationMultiplier = 0.5f;
        }
        else
        {
            _sensiMultiplier = 1f;
            _accelerationMultiplier = 1f;
        }


        // -------------------------- INPUT GYROSCOPE --------------------------

        // Input_Gyroscope
        float gyroMultiplier =  1f;


        if (OptionManager.GameDataLoaded.GyroIsActive)
        {
            _tempGyroVector.Set((gyroMultiplier * _maxGyroAngleX * _targetRewiredPlayer.GetAxis("Tilt X")) * OptionManager.GameDataLoaded.GyroSensitivityX * 0.5f * (OptionManager.GameDataLoaded.GyroLookYInversion ? -1 : 1),
                -_maxGyroAngleY * gyroMultiplier * _targetRewiredPlayer.GetAxis("Tilt Y") * OptionManager.GameDataLoaded.GyroSensitivityY * 0.5f,
                 _maxGyroAngleZ * gyroMultiplier * _targetRewiredPlayer.GetAxis("Tilt Z") * 0.5f * OptionManager.GameDataLoaded.GyroSensitivityX);

         }
        else
        {
            _tempGyroVector.Set(0, 0, 0);
        }

        // Holding PreventGyro discards tilt for this call even when the gyroscope is on.
        if (_targetRewiredPlayer.GetButton("PreventGyro"))
        {
            _tempGyroVector.Set(0,0,0);
        }
        
        _rotationAmount.x = Mathf.Lerp(_rotationAmount.x, (_tempGyroVector.y - _tempGyroVector.z) + (_targetRewiredPlayer.GetAxis("Look X") * OptionManager.GameDataLoaded.XSensitivity * _sensiMultiplier), _accelerationMultiplier );
        _rotationAmount.y = Mathf.Lerp(_rotationAmount.y, (_tempGyroVector.x) + (_targetRewiredPlayer.GetAxis("Look Y") * (OptionManager.GameDataLoaded.YSensitivity) * (OptionManager.GameDataLoaded.LookYInversion ? -1 : 1) * _sensiMultiplier) , _accelerationMultiplier  );

        // Horizontal input becomes yaw on the character and vertical input becomes pitch on the
        // camera.
        float yRot = _rotationAmount.x;
        float xRot = _rotationAmount.y;

        m_CharacterTargetRot = character.localRotation * Quaternion.Euler(0f, yRot, 0f);
        m_CameraTargetRot = camera.localRotation * Quaternion.Euler(-xRot, 0f, 0f);

        if (clampVerticalRotation)
        {
            m_CameraTargetRot = ClampRotationAroundXAxis(m_CameraTargetRot);
        }

        character.localRotation = m_CharacterTargetRot;
        camera.localRotation = m_CameraTargetRot;
    }


    Quaternion ClampRotationAroundXAxis(Quaternion q)
    {
        // Dividing by w leaves x equal to tan(angle / 2) for a rotation around X, so the angle can
        // be read back and clamped: a 150 degree pitch with a ±120 clamp becomes 120, and x is set
        // to tan(60°), about 1.73.
        q.x /= q.w;
        q.y /= q.w;
        q.z /= q.w;
        q.w = 1.0f;

        float angleX = 2.0f * Mathf.Rad2Deg * Mathf.Atan(q.x);

        angleX = Mathf.Clamp(angleX, ActiveXRotationClamp.x, ActiveXRotationClamp.y);

        q.x = Mathf.Tan(0.5f * Mathf.Deg2Rad * angleX);

        return q;
    }
}
