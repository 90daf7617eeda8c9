// Stand-in for UnityEngine.ParticleSystem and WindZone (Unity cannot run here): a particle system
// holding its emission rate, a wind zone its strength. No particle is simulated.
namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0 }

    public partial class ParticleSystem : Component
    {
        MinMaxCurve m_rateOverTime = new MinMaxCurve { constantMin = 10f, constantMax = 10f };

        public void Play() { }
        public void Stop() { }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public partial struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
        }

        /// <summary>A view on the system's emission settings: what is set through it goes to the system.</summary>
        public partial struct EmissionModule
        {
            readonly ParticleSystem m_system;
            internal EmissionModule(ParticleSystem system) { m_system = system; }
            public MinMaxCurve rateOverTime { get { return m_system.m_rateOverTime; } set { m_system.m_rateOverTime = value; } }
        }
    }

    public partial class WindZone : Component
    {
        public float windMain { get; set; } = 1f;
    }
}
