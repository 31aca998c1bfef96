// Stand-in for the keyboard-lighting device SDK's client: keeps the last value sent for each event; drives no device.
using System.Collections.Generic;

namespace GameSense
{
    public static class GSClient
    {
        private static readonly Dictionary<string, int> _eventValues = new Dictionary<string, int>();

        public static void SendEvent(string eventName, int value)
        {
            _eventValues[eventName] = value;
        }
    }
}
