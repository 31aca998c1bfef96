/*
 * Shows one input hint as a TextMeshPro sprite tag and drives the Animator's Open bool to show it,
 * hide it, or close it before the object is destroyed.
 */
using TMPro;
using UnityEngine;

public class InputPrompt : MonoBehaviour
{
    public TextMeshProUGUI TargetText;
    private Animator _animator;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }
    public void SetInputPromptSprite(string spriteName, bool open = true)
    {
        Debug.Log("Sprite name => " + spriteName);
        // The hint is a rich-text sprite tag, so the text shows the sprite with this name from its
        // sprite asset instead of plain text.
        TargetText.text = $"<sprite name=\"{spriteName}\">";
        if (open) Open();
    }
    public void Open(string spriteName)
    {
        SetInputPromptSprite(spriteName);
    }
    public void Open()
    {
        _animator.SetBool("Open", true);
    }
    public void Close()
    {
        _animator.SetBool("Open", false);
    }
    public void Remove()
    {
        _animator.SetBool("Open", false);
        // Destroy waits one second, so the closing animation can play before the object goes.
        Destroy(gameObject, 1);
    }



}
