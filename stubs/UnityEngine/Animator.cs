// Stand-in for the Unity engine: Animator (parameters, layers with weights, named states entered by Play/CrossFade).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string name, tag;
        public float normalizedTime { get; internal set; }
        public bool IsName(string n) { return name == n || (name != null && n.EndsWith("." + name)); }
        public bool IsTag(string t) { return tag == t; }
    }

    // No state machine runs: a state's normalizedTime grows by speed * deltaTime / length.
    public class Animator : Behaviour, ITick
    {
        // A state the host defines with AddState (or one entered by name, length 1, no tag).
        [Serializable]
        class State
        {
            public int layer;
            public string name, tag = "";
            public float length = 1f;
        }

        static readonly Dictionary<int, string> names = new Dictionary<int, string>();

        [SerializeField] List<State> states = new List<State>();
        [SerializeField] List<float> layerWeights = new List<float> { 1f };
        public float speed = 1f;
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly Dictionary<int, State> current = new Dictionary<int, State>();
        readonly Dictionary<int, float> elapsed = new Dictionary<int, float>();

        // Stable across runs (FNV-1a), with the name remembered so Play(hash) finds the state.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (var ch in name) h = (h ^ ch) * 16777619;
            names[(int)h] = name;
            return (int)h;
        }

        // For the host: defines a state on a layer (adding layers of weight 0 as needed); the first state of a layer is its default.
        public void AddState(string name, float length = 1f, string tag = "", int layer = 0)
        {
            while (layerWeights.Count <= layer) layerWeights.Add(0f);
            states.Add(new State { layer = layer, name = name, tag = tag, length = length });
        }

        public int layerCount { get { return layerWeights.Count; } }
        public float GetLayerWeight(int layer) { return layerWeights[layer]; }
        public void SetLayerWeight(int layer, float weight) { layerWeights[layer] = weight; }

        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return parameters.TryGetValue(name, out var v) ? v : 0f; }
        public void SetBool(string name, bool value) { parameters[name] = value ? 1f : 0f; }
        public void SetTrigger(string name) { parameters[name] = 1f; }

        static string NameOf(int hash) { return names.TryGetValue(hash, out var n) ? n : hash.ToString(); }

        public bool HasState(int layer, int stateID) { return states.Any(s => s.layer == layer && StringToHash(s.name) == stateID); }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            // Here -1 always means layer 0, whereas Unity plays the first state of that name on
            // any layer.
            if (layer < 0) layer = 0;
            var s = states.FirstOrDefault(x => x.layer == layer && x.name == stateName);
            // An undefined name becomes a new state of length 1 with no tag, whereas Unity warns
            // that the state cannot be found and keeps the current one.
            if (s == null) states.Add(s = new State { layer = layer, name = stateName });
            current[layer] = s;
            elapsed[layer] = (float.IsInfinity(normalizedTime) ? 0f : normalizedTime) * s.length;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { Play(NameOf(stateNameHash), layer, normalizedTime); }
        /// <summary>
        /// The transition duration is ignored: the state is entered at once, without Unity's blend
        /// from the old state.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f) { Play(stateName, layer, normalizedTime); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1) { Play(stateName, layer); }

        State Current(int layer)
        {
            if (!current.TryGetValue(layer, out var s))
            {
                s = states.FirstOrDefault(x => x.layer == layer);
                if (s != null) { current[layer] = s; elapsed[layer] = 0f; }
            }
            return s;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            var s = Current(layer);
            if (s == null) return new AnimatorStateInfo();
            return new AnimatorStateInfo { name = s.name, tag = s.tag, normalizedTime = elapsed[layer] / Math.Max(s.length, 1e-4f) };
        }

        void ITick.Tick()
        {
            if (!enabled) return;
            for (int layer = 0; layer < layerWeights.Count; layer++)
            {
                if (Current(layer) != null) elapsed[layer] += speed * Time.deltaTime;
            }
        }
    }
}
