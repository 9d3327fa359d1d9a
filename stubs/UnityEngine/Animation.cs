// Stand-in for Unity's Animator (engine, not rebuilt): keeps its parameters and the state it was told
// to play; no clip runs and no animation event fires (the host calls the event's method itself).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public class AnimationClip : Object
    {
        public float frameRate = 60f;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        public bool IsName(string name) { return m_Name != null && (m_Name == name || name.EndsWith("." + m_Name)); }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class Animator : Behaviour
    {
        [System.NonSerialized] private Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
        [System.NonSerialized] private HashSet<string> m_Triggers = new HashSet<string>();
        [System.NonSerialized] private Dictionary<int, string> m_States = new Dictionary<int, string>();

        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetTrigger(string name) { m_Triggers.Add(name); }
        public void ResetTrigger(string name) { m_Triggers.Remove(name); }
        public bool IsTriggerSet(string name) { return m_Triggers.Contains(name); }
        public void SetBool(string name, bool value) { m_Parameters[name] = value; }
        public bool GetBool(string name) { return Get(name, false); }
        public void SetFloat(string name, float value) { m_Parameters[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_States[layer < 0 ? 0 : layer] = stateName;
        }

        // The state last played on the layer (none before any Play).
        public string GetCurrentStateName(int layerIndex)
        {
            string name;
            return m_States.TryGetValue(layerIndex, out name) ? name : null;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { m_Name = GetCurrentStateName(layerIndex) }; }

        // No transitions run, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        // The controller's clip named after the current state, else its first clip (the default state's);
        // empty without a controller or clips.
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip[] clips = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : null;
            if (clips == null || clips.Length == 0)
                return new AnimatorClipInfo[0];
            string state = GetCurrentStateName(layerIndex);
            AnimationClip clip = System.Array.Find(clips, c => c != null && c.name == state) ?? clips[0];
            return new[] { new AnimatorClipInfo { clip = clip } };
        }

        private T Get<T>(string name, T fallback)
        {
            object value;
            return m_Parameters.TryGetValue(name, out value) && value is T ? (T)value : fallback;
        }
    }
}
