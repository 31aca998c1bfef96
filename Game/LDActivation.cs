/*
 * Switches all child colliders, inactive ones included, on or off and calls the child
 * MaterialFader's Show or Hide with 0 and 0.5, starting from InitialState when Start runs.
 */
using UnityEngine;

public class LDActivation : MonoBehaviour, ILevelDynamic
{
    private Collider[] _childrenColliders = new Collider[0];
    MaterialFader _childFader =null;

    public bool InitialState=false;

    #region ILevelDynamic functions

    /// <summary>
    /// Returns to InitialState only once Start has found a fader; otherwise it does nothing.
    /// </summary>
    public void Restart(bool isHardReset)
    {
        if(_childFader!=null)
        {
            SetActivatedState(InitialState);
        }
    }

    void Start()
    {
        _childFader=GetComponentInChildren<MaterialFader>(true);
        _childrenColliders=GetComponentsInChildren<Collider>(true);

        SetActivatedState(InitialState);
    }
    #endregion

    public void SetActivatedState(bool state)
    {
        for (int i=0; i<_childrenColliders.Length; i++)
        {
            _childrenColliders[i].enabled=state;
        }
        if(_childFader==null)
        {
            return;
        }
        if(state==true)
        {
            _childFader.Show(0f, 0.5f);
        }
        else
        {
            _childFader.Hide(0f, 0.5f);
        }
    }
}
