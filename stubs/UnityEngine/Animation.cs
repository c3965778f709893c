// Stand-in for UnityEngine's Animator and ParticleSystem, the AIBehavior states and EZCameraShake's shaker; not their code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A clip that the start hands an Animator: its length, its events and an optional turn of one child about y.</summary>
    public class AnimationClip
    {
        public string name;
        public float length;
        public List<KeyValuePair<float, string>> events = new List<KeyValuePair<float, string>>();
        public Transform turn;
        public float turnDegrees;
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        internal Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        internal string state;
        AnimationClip clip;
        float clipTime;

        public void Play(string stateName) { Play(stateName, -1, 0f); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            EndTurn();
            state = stateName;
            clip = clips.TryGetValue(stateName, out var c) ? c : null;
            clipTime = clip == null ? 0 : normalizedTime * clip.length;
        }

        /// <summary>
        /// Turns the hash into its decimal text and looks that up, so only a clip registered under
        /// that number plays; Unity matches the hash against the hashed state names, as made by
        /// Animator.StringToHash.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            Play(stateNameHash.ToString(), layer, normalizedTime);
        }

        void EndTurn()
        {
            if (clip != null && clip.turn != null) clip.turn.localRotation = Quaternion.identity;
        }

        internal static void StepAll(float dt)
        {
            foreach (var a in Host.components.OfType<Animator>().ToList())
            {
                if (a.clip != null && a.enabled && a.gameObject.activeInHierarchy) a.Advance(dt * a.speed);
            }
        }

        void Advance(float delta)
        {
            var c = clip;
            float prev = clipTime;
            clipTime += delta;
            foreach (var e in c.events)
            {
                if ((e.Key > prev || (prev == 0 && e.Key == 0)) && e.Key <= clipTime)
                {
                    gameObject.SendMessage(e.Value);
                    if (clip != c) return;
                }
            }
            if (c.turn != null) c.turn.localRotation = Quaternion.Euler(0, c.turnDegrees * Mathf.Clamp01(clipTime / c.length), 0);
            if (clipTime >= c.length)
            {
                EndTurn();
                clip = null;
            }
        }
    }

    public class ParticleSystem : Component
    {
        float startSize = 1f, simulationSpeed = 1f;
        bool emissionEnabled = true;
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float startSize { get { return ps.startSize; } set { ps.startSize = value; } }
            public float simulationSpeed { get { return ps.simulationSpeed; } set { ps.simulationSpeed = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
        }

        /// <summary>
        /// Only sets isPlaying and emits nothing, since particleCount changes only through Emit,
        /// Clear and Simulate, whereas Unity's Play starts emission.
        /// </summary>
        public void Play(bool withChildren = true) { isPlaying = true; }
        public void Clear(bool withChildren = true) { particleCount = 0; }

        /// <summary>With restart the system starts over from nothing, paused until played.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            // t is ignored, so no time passes and no particles appear, whereas Unity advances the
            // system by t seconds.
            if (restart) particleCount = 0;
            isPlaying = false;
        }

        public void Emit(int count) { particleCount += count; }
    }
}

namespace AIBehavior
{
    public class AIAnimationState
    {
        public string name;
    }

    public class AttackData { }

    public class BaseState
    {
        public string name;
        public AIAnimationState animationState;
    }

    /// <summary>Holds the states; a change while active tells the object's scripts the new state's animation.</summary>
    public class AIBehaviors : UnityEngine.MonoBehaviour
    {
        public BaseState initialState;
        public BaseState[] states = new BaseState[0];
        bool isActive;
        internal BaseState current;

        public void SetActive(bool active) { isActive = active; }

        public void ChangeActiveState(BaseState newState)
        {
            current = newState;
            if (isActive && newState != null) gameObject.SendMessage("OnAnimationState", newState.animationState);
        }

        public void ChangeActiveStateByIndex(int index) { ChangeActiveState(states[index]); }
    }
}

namespace EZCameraShake
{
    using UnityEngine;

    /// <summary>Shakes its own transform with smooth noise that fades to zero over each shake's fade-out time.</summary>
    public class CameraShaker : MonoBehaviour
    {
        public static CameraShaker Instance;
        const float PositionInfluence = 0.02f;
        const float RotationInfluence = 0.1f;

        class Shake
        {
            public float position, rotation, roughness, fadeOut, time, seed;
        }

        readonly List<Shake> shakes = new List<Shake>();

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        public void ShakeOnce(float positionMagnitude, float rotationMagnitude, float roughness, float fadeOutTime)
        {
            shakes.Add(new Shake { position = positionMagnitude, rotation = rotationMagnitude, roughness = roughness, fadeOut = fadeOutTime, seed = Random.Range(0f, 100f) });
        }

        static float Noise(float x) { return Mathf.Sin(x * 1.3f) * 0.6f + Mathf.Sin(x * 2.9f + 1.7f) * 0.4f; }

        void Update()
        {
            if (shakes.Count == 0) return;
            Vector3 pos = Vector3.zero, rot = Vector3.zero;
            foreach (var s in shakes)
            {
                s.time += Time.deltaTime;
                float fade = Mathf.Clamp01(1f - s.time / s.fadeOut);
                float x = s.seed + s.time * s.roughness * 60f;
                var n = new Vector3(Noise(x), Noise(x + 31f), Noise(x + 67f)) * fade;
                pos += n * s.position * PositionInfluence;
                rot += n * s.rotation * RotationInfluence;
            }
            shakes.RemoveAll(s => s.time >= s.fadeOut);
            transform.localPosition = pos;
            transform.localEulerAngles = rot;
        }
    }
}
