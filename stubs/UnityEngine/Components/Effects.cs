// Part of the stand-in for Unity's engine: particle systems and emitters (they keep their playing
// state; no particles are made), Handheld vibration (logged) and SystemInfo.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool emissionEnabled = true;
        public bool isPlaying { get; private set; }
        public float time { get; private set; }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
        }

        public EmissionModule emission => new EmissionModule { system = this };

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren)) s.isPlaying = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem s in Systems(withChildren)) s.isPlaying = false;
        }

        // Fast-forwards by t seconds (from 0 when restart) and leaves the system paused.
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.time = (restart ? 0 : s.time) + t;
                s.isPlaying = false;
            }
        }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
        public int particleCount { get; private set; }

        public void ClearParticles() => particleCount = 0;
        public void Emit() => particleCount++;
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
