// Part of the stand-in for the Unity engine: canvas, animation, renderers, materials, particles and sprites (nothing is drawn).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public class Animator : Behaviour
    {
        // Every trigger set, in order.
        public List<string> triggers = new List<string>();

        // Name of the state the animator is in; views or tests set it.
        public string currentState = "";

        // Replaced, never changed in place, so a copied animator keeps its own values.
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        public bool GetBool(string name)
        {
            bool value;
            return bools.TryGetValue(name, out value) && value;
        }

        public void SetBool(string name, bool value)
        {
            bools = new Dictionary<string, bool>(bools) { [name] = value };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(currentState);
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string state;

        internal AnimatorStateInfo(string state)
        {
            this.state = state ?? "";
        }

        // Matches the state's name, alone or with its layer ("Base Layer.Name").
        public bool IsName(string name)
        {
            string s = state ?? "";
            return name == s || name == "Base Layer." + s;
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public List<AnimationClip> clips = new List<AnimationClip>();

        // Name of the clip last cross-faded to, or null.
        public string playing;

        private Dictionary<AnimationClip, AnimationState> states = new Dictionary<AnimationClip, AnimationState>();

        public void CrossFade(string animation)
        {
            if (GetClip(animation) != null) playing = animation;
        }

        public AnimationClip GetClip(string name)
        {
            foreach (AnimationClip clip in clips)
                if (clip != null && clip.name == name) return clip;
            return null;
        }

        public int GetClipCount()
        {
            return clips.Count;
        }

        public IEnumerator GetEnumerator()
        {
            // A copied Animation starts with the original's table; it gets states of its own.
            foreach (AnimationState s in states.Values)
            {
                if (!ReferenceEquals(s.owner, this))
                {
                    states = new Dictionary<AnimationClip, AnimationState>();
                    break;
                }
            }
            var result = new List<AnimationState>();
            foreach (AnimationClip clip in clips)
            {
                if (clip == null) continue;
                AnimationState state;
                if (!states.TryGetValue(clip, out state))
                {
                    state = new AnimationState(clip.name, this);
                    states[clip] = state;
                }
                result.Add(state);
            }
            return result.GetEnumerator();
        }
    }

    public class AnimationState
    {
        public string name;
        public float speed = 1f;
        internal readonly Animation owner;

        internal AnimationState(string name, Animation owner)
        {
            this.name = name;
            this.owner = owner;
        }
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class Renderer : Component
    {
        private Material m_material;

        // Reading gives this renderer a material of its own: a copy of one it shares with another renderer.
        public Material material
        {
            get
            {
                if (m_material == null) m_material = new Material();
                else if (!ReferenceEquals(m_material.owner, this)) m_material = new Material(m_material) { name = m_material.name + " (Instance)" };
                m_material.owner = this;
                return m_material;
            }
            set
            {
                m_material = value;
                if (value != null) value.owner = this;
            }
        }
    }

    public class Material : Object
    {
        // Replaced, never changed in place, so a shallow copy of a material keeps its own values.
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        // The renderer this material is the own instance of, if any.
        internal Renderer owner;

        public Material()
        {
        }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            colors = source.colors;
            offsets = source.offsets;
        }

        public Color GetColor(string name)
        {
            Color value;
            return colors.TryGetValue(name, out value) ? value : Color.white;
        }

        public void SetColor(string name, Color value)
        {
            colors = new Dictionary<string, Color>(colors) { [name] = value };
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 value;
            return offsets.TryGetValue(name, out value) ? value : Vector2.zero;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            offsets = new Dictionary<string, Vector2>(offsets) { [name] = value };
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;

        // How many times Play() has been called.
        public int playCount;

        public void Play()
        {
            isPlaying = true;
            playCount++;
        }
    }

    public class Sprite : Object
    {
    }
}
