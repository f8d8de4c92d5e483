// Part of the stand-in for Unity's engine: particle systems and emitters (no particles are made; a
// system keeps only whether its emission is on), Handheld vibration (logged) and SystemInfo.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool emissionEnabled = true;

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        public EmissionModule emission => new EmissionModule { system = this };

        public void Play() { }
        public void Simulate(float t, bool withChildren = true, bool restart = true) { }
    }

    public class ParticleEmitter : Component
    {
        public void ClearParticles() { }
        public void Emit() { }
    }

    public static class Handheld
    {
        public static void Vibrate() => Engine.Log("Vibrate", "Handheld.Vibrate()");
    }

    public static class SystemInfo
    {
        public static bool supportsVibration { get; set; } = true;
        static SystemInfo() => Engine.Resetting += () => supportsVibration = true;
    }
}
