/*
 * Keeps an anchor point with a normal, a cross direction and an offset that can ride on a moving
 * object. When a collider is given, the values are stored in that collider transform's local
 * space, and the getters rotate them back by the transform's current rotation, so the point
 * follows the object. Every Set overload ends in the five-argument Set. LastPositionCheck and
 * LastRotationCheck snapshot the transform, so GetMovement and GetMagnitudeChange measure change
 * since the last UpdateLastPositionCheck call. The implicit conversion lets a point be used
 * wherever a Vector3 is expected.
 */
using UnityEngine;

public class RotationPoint
{
    #region Private and Read-Only Variables, Getters and Setters

    private Vector3 _worldOrigin;
    private Vector3 _localOrigin;

    private Vector3 _normal;
    private Vector3 _originalCross;

    private bool _isDynamic;
    private Vector3 _offset;
    #endregion

    #region Public Variables and Getter-Setters

    public Vector3 LastPositionCheck;
    public Quaternion LastRotationCheck;

    public Vector3 WorldOrigin { get { return _worldOrigin; } /* read-only */ }

    public Vector3 Normal
    {
        get
        {
            return _isDynamic ? TransformRef.rotation * _normal : _normal;
        }
    }

    public Collider ColliderRef;

    public Transform TransformRef;

    public Vector3 Cross
    {
        get
        {
            return _isDynamic ? TransformRef.rotation * _originalCross : _originalCross;
        }
        set
        {
            _originalCross = value;
        }
    }

    public Vector3 Offset
    {
        get
        {
            return _isDynamic ? TransformRef.rotation * _offset : _offset;
        }
    }

    public bool IsDynamic { get { return _isDynamic; } }
    #endregion

    #region Constructors
    public RotationPoint()
    {
    }

    public RotationPoint(RaycastHit hit, Vector3 cross = default(Vector3))
    {
        Set(hit, cross);
    }

    public RotationPoint(RotationPoint copyPoint)
    {
        Set(copyPoint);
    }

    public RotationPoint(Vector3 newOrigin, Vector3 newNormal, Vector3 newCross, Vector3 offset, Collider newColli)
    {
        Set(newOrigin, newNormal, newCross, offset, newColli);
    }
    #endregion
    #region Setters

    public void Set(RaycastHit hit, Vector3 cross)
    {
        // The origin is pushed off the surface along the normal by
        // GrapplingHook._rotationContactOffset, and the same push is kept as the offset; with
        // offset 0.05 and normal up, a hit at (0,0,0) gives origin (0,0.05,0).
        Set(hit.point + hit.normal * GrapplingHook._rotationContactOffset, hit.normal, cross, hit.normal * GrapplingHook._rotationContactOffset, hit.collider);
    }

    public void Set(RotationPoint copyPoint)
    {
        // Reads through the world-space getters, so a dynamic source is re-localised against its
        // collider's rotation at copy time.
        Set(copyPoint.GetWorldPoint(), copyPoint.Normal, copyPoint.Cross, copyPoint.Offset, copyPoint.ColliderRef);
    }

    public void Set(Vector3 worldPoint, Vector3 newNormal, Vector3 newCross, Vector3 offset, Collider newColli)
    {
        // A point is dynamic exactly when it has a collider; static points keep their values in
        // world space as given.
        _isDynamic = newColli != null;
        ColliderRef = newColli;

        _worldOrigin = worldPoint;
        _normal = newNormal;
        _offset = offset;

        if (_isDynamic)
        {
            TransformRef = newColli?.transform;

            // The inverse rotation turns world directions into local ones; with the transform
            // turned 90° about Y, a world normal of +X is stored as local +Z, and Normal turns it
            // back to +X.
            var detransformRotation = Quaternion.Inverse(TransformRef.rotation);

            _normal = (detransformRotation * newNormal);
            _offset = (detransformRotation * offset);

            LastPositionCheck = TransformRef.position;
            LastRotationCheck = TransformRef.rotation;

            Cross = (detransformRotation * newCross);
            // Stored relative to the transform's position in local axes, so GetWorldPoint returns
            // worldPoint right away and then tracks the object.
            _localOrigin = detransformRotation * (worldPoint - TransformRef.position);
        }
    }

    /// <summary>
    /// Pins the point to the transform's pivot; normal, cross and offset are not re-localised and
    /// are read through the transform's rotation from then on.
    /// </summary>
    public void ForceIsDynamic(Transform dynamicTransform)
    {
        _isDynamic = true;
        TransformRef = dynamicTransform;
        LastPositionCheck = TransformRef.position;
        LastRotationCheck = TransformRef.rotation;
        _localOrigin = Vector3.zero;
    }

    public void SetWorldOrigin(Vector3 worldOrigin)
    {
        SetWorldOrigin(worldOrigin, ColliderRef);
    }

    public void SetWorldOrigin(Vector3 worldOrigin, Collider newCollider)
    {
        Set(worldOrigin, Normal, Cross, Offset, newCollider);
    }

    public void SetWorldOrigin(Vector3 worldOrigin, Transform newTransform)
    {
        // Normal, Cross and Offset are read before Set runs, and passing null stores them
        // unchanged before the point is forced dynamic.
        Set(worldOrigin, Normal, Cross, Offset, null);
        ForceIsDynamic(newTransform);
    }
    #endregion

    public Vector3 GetMovement()
    {
        // Returns zero whenever ColliderRef is null, which includes points made dynamic through
        // the Transform overload.
        return ColliderRef == null ? Vector3.zero : GetWorldPoint() - GetLastPositionCheck();
    }

    public void UpdateLastPositionCheck()
    {
        if (_isDynamic)
        {
            LastPositionCheck = TransformRef.position;
            LastRotationCheck = TransformRef.rotation;
        }
    }

    public float GetMagnitudeChange(RotationPoint otherPoint)
    {
        // Positive when the two points moved apart since their snapshots; 5 units apart before and
        // 6 now gives 1.
        return Vector3.Distance(GetWorldPoint(), otherPoint.GetWorldPoint()) - Vector3.Distance(GetLastPositionCheck(), otherPoint.GetLastPositionCheck());
    }
    public float GetMagnitudeChange(Vector3 otherOldPos, Vector3 otherNewPos)
    {
        return Vector3.Distance(GetWorldPoint(), otherNewPos) - Vector3.Distance(GetLastPositionCheck(), otherOldPos);
    }


    public Vector3 GetLastPositionCheck()
    {
        // Rebuilds the world point from the snapshot pose, using the same local origin as
        // GetWorldPoint.
        return LastPositionCheck + LastRotationCheck * _localOrigin;
    }

    public Vector3 GetWorldPoint()
    {
        return _isDynamic ? TransformRef.position + TransformRef.rotation * _localOrigin : WorldOrigin;
    }

    public static implicit operator Vector3(RotationPoint self)
    {
        return self.GetWorldPoint();
    }
}
