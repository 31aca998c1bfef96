/*
 * Plays SpritesToDisplay as a flipbook on a UI Image, switching frame every SpeedDisplay seconds
 * and pausing while an attached Teloche reports IsActive false. OnValidate previews the first
 * sprite in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelTutorial : MonoBehaviour
{
    [Space]
    public float SpeedDisplay = 0.5f;
    public Sprite[] SpritesToDisplay;
    public Image _targetImage;

    private float LastTimeStamp = 0.0f;
    private int ActiveIndex = 0;
    private Teloche _linkedTeloche = null;
    // Start is called before the first frame update
    void Start()
    {
        if(_targetImage == null)
        {
            _targetImage = GetComponentInChildren<Image>(true);
        }
        _linkedTeloche = GetComponent<Teloche>();
        LastTimeStamp = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        if(_linkedTeloche != null)
        {
            if (!_linkedTeloche.IsActive)
            {
                return;
            }
        }

        if (SpritesToDisplay.Length > 0)
        {
            // Checked once per frame, and the stamp is reset to the current time. With
            // SpeedDisplay 0.5 and a frame landing at 0.52 s, the next switch comes no earlier
            // than 1.02 s.
            if (Time.time > LastTimeStamp + SpeedDisplay)
            {
                LastTimeStamp = Time.time;


                ActiveIndex = (ActiveIndex + 1).LoopAround(0, SpritesToDisplay.Length - 1);
                _targetImage.sprite = SpritesToDisplay[ActiveIndex];
            }
        }
    }

    private void OnValidate()
    {
        if(SpritesToDisplay.Length > 0)
        {
            if(_targetImage != null)
            {
                _targetImage.sprite = SpritesToDisplay[0];
            }
        }
    }
}
