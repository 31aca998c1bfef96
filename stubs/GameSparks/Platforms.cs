// Stand-in for the GameSparks platform interfaces that the SDK's timer and web-socket files implement.
using System;

namespace GameSparks.Platforms
{
    public interface IGameSparksTimer
    {
        void Initialize(int interval, Action callback);
        void Trigger();
        void Stop();
    }

    public interface IGameSparksWebSocket
    {
    }
}
