/*
 * A level chunk with several alternative ends under _endsContainer: one end is chosen, at random
 * or by facing direction, the others are disabled, and the chosen end's child CurvySpline becomes
 * the public spline. Awake switches cubes to cutout shaders and gives plain cubes a hidden
 * MaterialFader, so Init, after settling the end, can fade every cube in through Appear. OnEntry
 * fires the first time a PlayerController enters the trigger. Two inspector buttons run editor
 * helpers that build missing end splines and apply the cutout shaders.
 */
using System;
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;
using Guid = System.Guid;
using Random = UnityEngine.Random;

[RequireComponent(typeof(BoxCollider))]
public class LevelPattern : MonoBehaviour
{
    public event Action<LevelPattern> OnEntry;
    
    /// <summary>
    /// Serialized, so copies made from the same saved asset share this string, which
    /// PrefabInstanceEquals compares.
    /// </summary>
    [SerializeField, ReadOnly] private string _id = Guid.NewGuid().ToString(); 
    [InspectorButton("AutoCreateSplines")] public bool autoCreateSplines;
    [InspectorButton("SetCubesToCutout")] public bool setCubesToCutout;

    [Header("References")]
    public CurvySpline spline;

    [Tooltip("Root of all possible ends")]
    [SerializeField] private Transform _endsContainer;
    
    private bool _playerHasEntered = false;
    
    private Transform _end = null;
    public Transform End { 
        get => _end;
        private set {
            _end = value;
            // The spline is looked up under the new end; it is null if that end has no CurvySpline
            // child.
            spline = _end.GetComponentInChildren<CurvySpline>();
        }
    }
    
    public Vector3 EndLocalForward => GetLocalForward(_end);

    private void Awake()
    {
        CubeMaterial[] cubes = GetComponentsInChildren<CubeMaterial>();
        
        // activate all cutout cubes
        SetCubesToCutout();
        for (int i = cubes.Length - 1; i >= 0; --i)
        {
            CubeMaterial cube = cubes[i];

            // Cubes under a BreakableCube and cubes that already have a fader are left as they
            // are.
            if(cube.transform.parent.GetComponent<BreakableCube>()) continue;
            if(cube.GetComponent<MaterialFader>()) continue;
            
            // New faders start hidden; Appear shows them once Init has run.
            cube.gameObject.AddComponent<MaterialFader>().Hide();
        }
    }

    public void Init()
    {
        // An end set earlier through SetEndFromIndex is kept.
        if (!_end) SetRandomEnd();
        DisableOtherEnds();
        Appear();
    }

    public void Appear()
    {
        MaterialFader[] faders = GetComponentsInChildren<MaterialFader>();
        
        for(int i = faders.Length - 1; i >= 0; --i)
        {
            faders[i].Show();
        }
    }
    
    public void Disappear()
    {
        MaterialFader[] faders = GetComponentsInChildren<MaterialFader>();
        
        for(int i = faders.Length - 1; i >= 0; --i)
        {
            faders[i].Hide(0f, 0.3f);
        }
    }
    
    
    // END HANDLING
    private void DisableOtherEnds()
    {
        for (int i = _endsContainer.childCount - 1; i >= 0; --i)
        {
            Transform child = _endsContainer.GetChild(i);

            if (child != _end)
            {
                child.gameObject.SetActive(false);
            }
        }
    }
    
    public int TryGetLeftEndIndex() => TryGetEndIndexInDirection(Vector3.left);
    public int TryGetForwardEndIndex() => TryGetEndIndexInDirection(Vector3.forward);
    public int TryGetRightEndIndex() => TryGetEndIndexInDirection(Vector3.right);

    // We end up with -1 if we fail
    private int TryGetEndIndexInDirection(Vector3 direction)
    {
        List<int> validValues = new List<int>();
        
        int childCount = _endsContainer.childCount;
        for (int i = 0; i < childCount; i++)
        {
            // Compares the child's world-space forward with an axis vector using Unity's
            // approximate Vector3 equality, so only ends turned to that world axis match.
            if (_endsContainer.GetChild(i).forward == direction)
            {
                validValues.Add(i);
            }
        }

        if (validValues.Count > 0)
        {
            // Picks uniformly among matching ends; with none the result is -1.
            int resultIndex = Random.Range(0, validValues.Count);
            return validValues[resultIndex];
        }

        return -1;

    }
    
    public void SetEndFromIndex(int endIndex)
    {
        // Any out-of-range index, including the -1 from a failed direction search, falls back to a
        // random end.
        if (endIndex < 0 || endIndex >= _endsContainer.childCount)
        {
            SetRandomEnd();
            return;
        }

        End = _endsContainer.GetChild(endIndex);
    }

    public void SetRandomEnd() =>  End = _endsContainer.GetChild(Random.Range(0, _endsContainer.childCount));
    
    // UTILITIES
    private Vector3 GetLocalForward(Transform target)
    {
        return transform.InverseTransformDirection(target.forward);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the first PlayerController entry counts; later entries are ignored for the life of
        // the pattern.
        if (!other.GetComponent<PlayerController>() || _playerHasEntered)
            return;

        _playerHasEntered = true;
        OnEntry?.Invoke(this);
    }


    public bool PrefabInstanceEquals(LevelPattern other)
    {
        return _id == other._id;
    }
    
    // EDITOR TOOLING
    private void AutoCreateSplines()
    {
        for (int i = _endsContainer.childCount - 1; i >= 0; --i)
        {
            Transform mainEnd = _endsContainer.GetChild(i);
            // Ends that already have a spline are skipped, so the tool can be run again.
            if (mainEnd.GetComponentInChildren<CurvySpline>()) continue;
            
            CurvySpline spline = CurvySpline.Create();
            CurvySplineSegment point1 = spline.Add();
            point1.SetLocalPosition(Vector3.zero);
            point1.SetRotation(transform.rotation);  
            
            // A middle node is added only when the end is turned relative to the pattern and its
            // local z and x differ.
            if (transform.rotation != mainEnd.rotation  
                && mainEnd.localPosition.z != mainEnd.localPosition.x)
            { 
                // position for second node
                CurvySplineSegment point2 = spline.Add();
                float dot = mainEnd.localPosition.z;
                float ddot = Mathf.Abs(mainEnd.localPosition.x);

                // A mostly forward end gets a node at 7/8 of its depth, so an end at (10, 0, 40)
                // gives (0, 0, 35); a mostly sideways end gets one at full depth and 1/8 of its
                // sideways offset, so (-30, 0, 20) gives (-3.75, 0, 20).
                if (dot > ddot)
                {
                    point2.SetLocalPosition(Vector3.forward * dot * (7f / 8f));
                    point2.SetRotation(transform.rotation);
                }
                else
                {
                    point2.SetLocalPosition(Vector3.forward * dot + Vector3.right * (mainEnd.localPosition.x * 1f / 8f));
                    point2.SetRotation(mainEnd.rotation);
                }
            }

            CurvySplineSegment point3 = spline.Add();
            point3.SetLocalPosition(mainEnd.localPosition);  
            point3.SetRotation(mainEnd.rotation);
                
            spline.transform.parent = mainEnd;
        }
    }
    
    private void SetCubesToCutout()
    {
        CubeMaterial[] cubes = GetComponentsInChildren<CubeMaterial>();
        
        // activate all cutout cubes
        for (int i = 0; i < cubes.Length; i++)
        {
            CubeMaterial.CubeShaderType type = cubes[i].CubeDisplayState.ShaderTypeDesired;
            
            // Normal becomes Cutout and Transparent becomes Transparent_Cutout; other types stay
            // as they are.
            if (type == CubeMaterial.CubeShaderType.Normal)
            {
                type = CubeMaterial.CubeShaderType.Cutout;
            } 
            else if (type == CubeMaterial.CubeShaderType.Transparent)
            {
                type = CubeMaterial.CubeShaderType.Transparent_Cutout;
            }

            // The display state is updated only for cubes whose shader actually changes, keeping
            // their desired cube type.
            if (type != cubes[i].CubeDisplayState.ShaderTypeDesired)
            {
                cubes[i].UpdateDisplayState(cubes[i].CubeDisplayState.CubeTypeDesired, type);
            }
        }
    }
}
