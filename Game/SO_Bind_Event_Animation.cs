/*
 * A keyboard-lighting animation: PlayEvent starts it on the device, StopEvent ends it (value 0).
 */
public class SO_Bind_Event_Animation : SO_Bind_Event
{
    public void StopEvent()
    {
        SendEvent(0);
    }
}
