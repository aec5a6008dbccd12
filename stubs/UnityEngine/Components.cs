// Stand-in for the Unity engine API (built-in components: Camera, renderers, colliders, AudioSource, Animator, Animation, ParticleSystem; they hold their data, nothing is drawn or heard), written for this game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
    }

    public sealed class Camera : Behaviour
    {
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        // Projection: a perspective view of 60 degrees, as a new camera has.
        private const float FieldOfView = 60f;
        private const float NearClipPlane = 0.3f;

        private Rect PixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }

        public float aspect
        {
            get
            {
                Rect p = PixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
        }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Object o in EngineLoop.FindObjects(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.gameObject.tag == "MainCamera")
                        return c;
                }
                return null;
            }
        }

        // Half extents of the view at a distance.
        private Vector2 HalfView(float distance)
        {
            float halfHeight = (float)Math.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfView(local.z);
            Rect p = PixelRect;
            float nx = half.x != 0f ? local.x / half.x : 0f;
            float ny = half.y != 0f ? local.y / half.y : 0f;
            return new Vector3(p.x + (nx + 1f) * 0.5f * p.width, p.y + (ny + 1f) * 0.5f * p.height, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect p = PixelRect;
            float nx = p.width > 0f ? (position.x - p.x) / p.width * 2f - 1f : 0f;
            float ny = p.height > 0f ? (position.y - p.y) / p.height * 2f - 1f : 0f;
            Vector2 half = HalfView(position.z);
            Vector3 local = new Vector3(nx * half.x, ny * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, NearClipPlane));
            // The ray starts at the camera position, whereas the ray Unity returns starts on the
            // near clip plane; the direction points through the same near-plane point.
            return new Ray(transform.position, near - transform.position);
        }
    }

    public enum LightProbeUsage
    {
        BlendProbes = 1,
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private bool m_MaterialsInstanced;

        public int sortingOrder { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        // Reading materials gives this renderer its own copies, as the engine does.
        public Material[] materials
        {
            get
            {
                if (!m_MaterialsInstanced)
                {
                    for (int i = 0; i < m_Materials.Length; i++)
                    {
                        if (m_Materials[i] != null)
                            m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                    }
                    m_MaterialsInstanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
                m_MaterialsInstanced = true;
            }
        }

        public Material material
        {
            get
            {
                Material[] all = materials;
                return all.Length > 0 ? all[0] : null;
            }
            set
            {
                if (m_Materials.Length == 0)
                    m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public bool updateWhenOffscreen { get; set; }

        // There is no mesh data to bake.
        public void BakeMesh(Mesh mesh)
        {
        }
    }

    /// <summary>Keeps its settings; no trail is drawn, so there are no points to clear.</summary>
    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public void Clear()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed class AudioSource : Behaviour
    {
        private float m_StartedAt = -1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        /// <summary>
        /// Only stored in this stub: nothing starts the clip when the source is enabled, which
        /// Unity does when this is set and a clip is assigned.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;

        // Nothing is heard; a clip counts as playing for its length (forever when looping).
        public bool isPlaying
        {
            get
            {
                if (m_StartedAt < 0f || clip == null)
                    return false;
                return loop || Time.time - m_StartedAt < clip.length;
            }
        }

        public void Play()
        {
            // Starts the timer even when the source or its object is inactive; Unity does not play
            // a disabled audio source.
            m_StartedAt = Time.time;
        }

        public void Stop()
        {
            m_StartedAt = -1f;
        }
    }

    public struct AnimatorStateInfo
    {
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    /// <summary>
    /// Keeps its parameters; there is no controller, so no state runs and no behaviour is attached, except
    /// the clip events a scene gives by trigger (TriggerEvents): the state the trigger starts runs to its end
    /// at once, and its events' methods are sent to the object.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
        private readonly HashSet<string> m_Triggers = new HashSet<string>();
        private readonly List<StateMachineBehaviour> m_Behaviours = new List<StateMachineBehaviour>();

        /// <summary>Stand-in only: the methods a trigger's clip calls, in order (the controller's data).</summary>
        public readonly Dictionary<string, string[]> TriggerEvents = new Dictionary<string, string[]>();

        /// <summary>Stand-in only: the parameter a clip's event passes to its method, by the method's name (none if not given).</summary>
        public readonly Dictionary<string, object> EventParameters = new Dictionary<string, object>();

        public void SetTrigger(string name)
        {
            m_Triggers.Add(name);
            if (TriggerEvents.TryGetValue(name, out string[] events))
                foreach (string method in events)
                    gameObject.SendMessage(method, EventParameters.TryGetValue(method, out object parameter) ? parameter : null, SendMessageOptions.DontRequireReceiver);
        }

        public void ResetTrigger(string name)
        {
            m_Triggers.Remove(name);
        }

        public void SetBool(string name, bool value)
        {
            m_Parameters[name] = value;
        }

        public void SetInteger(string name, int value)
        {
            m_Parameters[name] = value;
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            foreach (StateMachineBehaviour b in m_Behaviours)
            {
                if (b is T t)
                    return t;
            }
            return null;
        }
    }

    public enum AnimationCullingType
    {
        AlwaysAnimate = 0,
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4,
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            Clip = clip;
            this.name = name;
        }

        internal AnimationClip Clip { get; private set; }

        public string name { get; private set; }
    }

    /// <summary>Keeps its clips; a clip that is played counts as playing for its length, nothing moves.</summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> m_States = new List<AnimationState>();
        private AnimationState m_Playing;
        private float m_StartedAt;

        public AnimationCullingType cullingType { get; set; }

        public IEnumerator GetEnumerator()
        {
            return new List<AnimationState>(m_States).GetEnumerator();
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_States.RemoveAll(s => s.name == newName);
            m_States.Add(new AnimationState(clip, newName));
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = m_States.Find(x => x.name == name);
            return s != null ? s.Clip : null;
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = m_States.Find(x => x.name == animation);
            if (s == null)
                return false;
            m_Playing = s;
            m_StartedAt = Time.time;
            return true;
        }

        public bool isPlaying
        {
            get { return m_Playing != null && m_Playing.Clip != null && Time.time - m_StartedAt < m_Playing.Clip.length; }
        }

        public bool IsPlaying(string name)
        {
            return isPlaying && m_Playing.name == name;
        }
    }

    /// <summary>Keeps its settings; no particle is made.</summary>
    public sealed class ParticleSystem : Component
    {
        private float m_Duration = 5f;
        private Color m_StartColor = Color.white;
        private Vector3 m_ShapeScale = Vector3.one;

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float duration
            {
                get { return m_System.m_Duration; }
            }

            public Color startColor
            {
                get { return m_System.m_StartColor; }
                set { m_System.m_StartColor = value; }
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public Vector3 scale
            {
                get { return m_System.m_ShapeScale; }
                set { m_System.m_ShapeScale = value; }
            }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        // No particles are made, so there is nothing to start or stop.
        public void Play()
        {
        }

        public void Stop()
        {
        }
    }
}
