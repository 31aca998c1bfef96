/*
 * Holds a player skin's mesh, animator and sound references, and on Awake moves the grappling hook
 * and the energy gage's enclosing canvas under this skin's parent transforms.
 */
using UnityEngine;

public class PlayerSkin : MonoBehaviour
{
    [HeaderAttribute("Mesh Refs")]
    public Animator _animator;
    public Transform AimTransform;
    public Transform LeftHandRoot;
    public GameObject HookMesh;
    public GameObject[] AllFPSRenderers;
    public SoundList SoundList;

    [Header("Grappling Hook")] 
    public GrapplingHook GrapplingHookRef;
    public Transform GrapplingHookParent;
    
    [Header("Energy Gage")] 
    public EnergyGage EnergyGage;
    public Transform EnergyGageParent;

    void Awake()
    {
        GrapplingHookRef.transform.SetParent(GrapplingHookParent, true);
        // The gage's parent Canvas is moved rather than the gage itself; true keeps its current
        // world position.
        EnergyGage.GetComponentInParent<Canvas>().transform.SetParent(EnergyGageParent, true);
    }
}
