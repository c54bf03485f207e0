// Stands in for Unity's built-in components and assets the game touches: AudioClip, AudioSource, Animator
// (a state per trigger, timed; onHalfPlayed and nextStates are host hooks), SpriteRenderer, Sprite,
// ParticleSystem and Camera. No art or sound exists: they keep the state the game and the player read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length => 2f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        bool playing;
        double started, oneShotsEnd;

        public bool isPlaying => playing && clip != null && (loop || Time.now < started + clip.length) || Time.now < oneShotsEnd;
        public void Play() { playing = true; started = Time.now; }
        public void Stop() { playing = false; oneShotsEnd = 0; }
        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) oneShotsEnd = Math.Max(oneShotsEnd, Time.now + clip.length);
        }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float length { get; internal set; }
    }

    public class Animator : Behaviour
    {
        public static event Action<Animator, string> onHalfPlayed;
        public static Dictionary<string, string> nextStates = new Dictionary<string, string>();
        const float StateLength = 0.5f;
        string state = "idle";
        float played;
        bool halfDone;
        List<string> triggers = new List<string>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetTrigger(string name) { if (!triggers.Contains(name)) triggers.Add(name); }
        public void ResetTrigger(string name) => triggers.Remove(name);
        public void Play(string stateName) => Enter(stateName);
        public int GetLayerIndex(string layerName) => 0;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { fullPathHash = StringToHash("Base Layer." + state), length = StateLength };

        void Enter(string name)
        {
            state = name;
            played = 0;
            halfDone = false;
        }

        // A set trigger is taken on the next animator update from a resting (idle) state, else when the state
        // has played its length (as a transition with exit time); a state that has played its length without
        // a trigger moves to its next state (idle unless nextStates says otherwise; an idle state, or a state
        // that is its own next state, loops).
        internal void Tick(float dt)
        {
            if (triggers.Count > 0 && state.Contains("idle"))
            {
                TakeTrigger();
                return;
            }
            played += dt;
            if (!halfDone && played >= StateLength / 2)
            {
                halfDone = true;
                Engine.Guard(() => onHalfPlayed?.Invoke(this, state));
            }
            if (played >= StateLength && triggers.Count > 0) TakeTrigger();
            else if (played >= StateLength)
            {
                string next = nextStates.TryGetValue(state, out var n) ? n : state.Contains("idle") ? state : "idle";
                if (next != state) Enter(next);
            }
        }

        void TakeTrigger()
        {
            Enter(triggers[0]);
            triggers.RemoveAt(0);
        }

        internal static void Reset()
        {
            onHalfPlayed = null;
            nextStates.Clear();
        }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class ParticleSystem : Component
    {
        double playingUntil = -1;
        public bool isPlaying => Time.now < playingUntil;
        public void Play() => playingUntil = Time.now + 1;
        public void Stop() => playingUntil = -1;
        public void Clear() { }
    }

    public class Camera : Behaviour
    {
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }
}
