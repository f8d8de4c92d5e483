// Part of the stand-in for Unity's engine: the legacy Animation component with its AnimationStates,
// and the Animator's look-at settings. States keep their time, speed and wrap mode; the only curves are
// the default clip's local positions of the animated object (clipPositions), sampled as Unity samples
// a clip's curves: in the frame's animation pass, after Update and before LateUpdate.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum WrapMode { Once, Loop }

    public class Animation : Behaviour, IEnumerable
    {
        // The states belong to this component only, so they live outside its copied fields.
        static readonly ConditionalWeakTable<Animation, List<AnimationState>> table = new ConditionalWeakTable<Animation, List<AnimationState>>();

        // Set by the prefab layouts: one clip name and length (seconds) per state; the first is the default clip.
        public string[] clipNames = new string[0];
        public float[] clipLengths = new float[0];
        // Set by the host's scenes: the default clip's local positions of this object, evenly spaced over its length.
        public Vector3[] clipPositions = new Vector3[0];
        // Plays the default clip by itself once the object is awake (off unless a layout or scene turns it on).
        public bool playAutomatically;
        bool autoPlayed;
        [SerializeField] WrapMode mode = WrapMode.Once;

        List<AnimationState> States => table.GetValue(this, a => a.clipNames.Select((n, i) => new AnimationState(
            n, i < a.clipLengths.Length ? a.clipLengths[i] : 1f, a.mode)).ToList());

        // Setting the component's wrap mode sets it on every state, as Unity does.
        public WrapMode wrapMode
        {
            get => mode;
            set { mode = value; foreach (AnimationState s in States) s.wrapMode = value; }
        }

        public AnimationState this[string name] => States.FirstOrDefault(s => s.name == name);

        public bool isPlaying => States.Any(s => s.enabled);

        public IEnumerator GetEnumerator() => States.GetEnumerator();

        // Plays the default clip (the first) unless it is already playing, and stops the others.
        public bool Play()
        {
            if (States.Count == 0) return false;
            foreach (AnimationState s in States.Skip(1)) s.Stop();
            AnimationState first = States[0];
            if (!first.enabled) { first.time = 0; first.enabled = true; }
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in States) s.Stop();
        }

        public void Sample() => Apply();

        // Poses this object as the default clip has it at the clip's time, while the clip plays.
        internal void Apply()
        {
            if (!enabled) return;
            if (playAutomatically && !autoPlayed) { autoPlayed = true; Play(); }
            if (clipPositions.Length == 0 || States.Count == 0) return;
            AnimationState s = States[0];
            float n = s.normalizedTime;
            if (!s.enabled) return;
            if (s.wrapMode == WrapMode.Loop) n -= Mathf.Floor(n);
            float f = Mathf.Clamp01(n) * (clipPositions.Length - 1);
            int i = Mathf.Min((int)f, clipPositions.Length - 2);
            transform.localPosition = clipPositions.Length == 1 ? clipPositions[0] : Vector3.Lerp(clipPositions[i], clipPositions[i + 1], f - i);
        }
    }

    public class AnimationState
    {
        readonly string stateName;
        bool on;
        float speedValue = 1f, baseTime, baseClock;

        internal AnimationState(string name, float length, WrapMode wrapMode)
        {
            stateName = name; this.length = length; this.wrapMode = wrapMode;
        }

        public string name => stateName;
        public float length { get; }
        public WrapMode wrapMode { get; set; }

        bool Repeats => wrapMode == WrapMode.Loop;

        // Time runs lazily from Time.time while enabled; a clip that plays once stops at its end and rewinds.
        public float time
        {
            get
            {
                float t = on ? baseTime + (Time.time - baseClock) * speedValue : baseTime;
                if (on && !Repeats && length > 0 && t >= length) { Stop(); return 0; }
                return t;
            }
            set { baseTime = value; baseClock = Time.time; }
        }

        void Rebase() => time = time;

        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }

        public float speed
        {
            get => speedValue;
            set { Rebase(); speedValue = value; }
        }

        public bool enabled
        {
            get { _ = time; return on; }
            set { Rebase(); on = value; }
        }

        internal void Stop() { on = false; baseTime = 0; }
    }

    public class Animator : Behaviour
    {
        public float lookAtWeight { get; private set; }
        public Vector3 lookAtPosition { get; private set; }

        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f) => lookAtWeight = weight;

        public void SetLookAtPosition(Vector3 lookAtPosition) => this.lookAtPosition = lookAtPosition;
    }
}
