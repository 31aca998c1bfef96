/*
 * Feedback form that slides in and out through the Animator bool "IsOpen". SendMail passes the
 * chosen category name, sender and body to ConsoleV.SendMail. The "MailLoading" bool and the
 * "MailSent" and "MailFail" triggers show progress, both for an immediate refusal and for the
 * later callback result.
 */
using System;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ReportSidePanel : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField SenderMail;

    [SerializeField]
    private TMP_InputField MessageBody;

    [SerializeField]
    private TMP_Dropdown MessageType;

    public enum ReportMailType
    {
        Feedback,
        Bug,
        Request,
        Contact,
    }

    private Animator _animator;

    private bool IsOpen
    {
        get
        {
            return _animator.GetBool("IsOpen");
        }
    }

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    public void Toggle()
    {
        if(IsOpen)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    public void Open()
    {
        _animator.SetBool("IsOpen", true);
    }

    public void Close()
    {
        _animator.SetBool("IsOpen", false);
    }

    public void SendMail()
    {
        _animator.SetBool("MailLoading", true);
        // The dropdown index picks an enum name by position, so index 1 sends "Bug". The dropdown
        // options must follow the enum order, and an index of 4 or more is out of range.
        bool success = ConsoleV.SendMail(Enum.GetNames(typeof(ReportSidePanel.ReportMailType))[MessageType.value], SenderMail.text, MessageBody.text, OnMailResolved);

        // A false return reports failure right away. A true return leaves the result to
        // OnMailResolved.
        if (!success)
        {
            _animator.SetBool("MailLoading", false);
            _animator.SetTrigger("MailFail");
        }
    }

    private void OnMailResolved(bool success)
    {
        _animator.SetBool("MailLoading", false);

        if (success)
        {
            _animator.SetTrigger("MailSent");
        }
        else
        {
            _animator.SetTrigger("MailFail");
        }
    }

    public void CloseNReset()
    {
        Close();
        // Clear runs 0.3 seconds later through Invoke, after the close has begun.
        Invoke(nameof(Clear), 0.3f);
    }

    public void Clear()
    {
        SenderMail.text = "";
        MessageBody.text = "";
        // Index 0 selects the first option, "Feedback".
        MessageType.value = 0;
    }
}
