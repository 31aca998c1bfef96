// Stand-in for UnityEngine.ParticleSystem: keeps whether it plays and its module settings; emits and draws nothing.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        bool m_Playing;
        float m_Duration = 5f, m_StartLifetimeMultiplier = 1f, m_SimulationSpeed = 1f;
        MinMaxGradient m_StartColor = Color.white;
        bool m_Emission = true;
        MinMaxCurve m_RateOverTime = 10f;
        Vector3 m_ShapePosition;

        /// <summary>
        /// Stays true until Stop, whatever the duration; in Unity, a non-looping system stops
        /// playing once its duration ends and its particles die.
        /// </summary>
        public bool isPlaying => m_Playing;
        public MainModule main => new MainModule { s = this };
        public EmissionModule emission => new EmissionModule { s = this };
        public ShapeModule shape => new ShapeModule { s = this };

        public void Play(bool withChildren = true) => SetPlaying(withChildren, true);
        /// <summary>
        /// stopBehavior is ignored; in Unity, StopEmittingAndClear also removes the live particles.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) => SetPlaying(withChildren, false);

        void SetPlaying(bool withChildren, bool value)
        {
            foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) p.m_Playing = value;
        }

        public void Clear(bool withChildren = true) { }
        /// <summary>
        /// Emits nothing; Unity spawns count particles at once.
        /// </summary>
        public void Emit(int count) { }
        public void Emit(EmitParams emitParams, int count) { }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }

        public struct MainModule
        {
            internal ParticleSystem s;
            public float duration => s.m_Duration;
            public float startLifetimeMultiplier { get => s.m_StartLifetimeMultiplier; set => s.m_StartLifetimeMultiplier = value; }
            public float simulationSpeed { get => s.m_SimulationSpeed; set => s.m_SimulationSpeed = value; }
            public MinMaxGradient startColor { get => s.m_StartColor; set => s.m_StartColor = value; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.m_Emission; set => s.m_Emission = value; }
            public MinMaxCurve rateOverTime { get => s.m_RateOverTime; set => s.m_RateOverTime = value; }
            public float rateOverTimeMultiplier { get => s.m_RateOverTime.constant; set => s.m_RateOverTime.constant = value; }
        }

        public struct ShapeModule
        {
            internal ParticleSystem s;
            public Vector3 position { get => s.m_ShapePosition; set => s.m_ShapePosition = value; }
        }

        [System.Serializable]
        public struct MinMaxCurve
        {
            internal float constant;
            public AnimationCurve curveMin;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }

        [System.Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }
    }
}
