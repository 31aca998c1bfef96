/*
 * Forwards two named callbacks to TargetObject through SendMessage, reaching every script on that
 * object with a matching method.
 */
using UnityEngine;

public class MessageTransmitter : MonoBehaviour
{
    public GameObject TargetObject;

    public void SpawnCountdownFinished()
    {
        TargetObject.SendMessage("SpawnCountdownFinished");
    }

    public void OnCountDownOver()
    {
        TargetObject.SendMessage("OnCountDownOver");
    }
}
