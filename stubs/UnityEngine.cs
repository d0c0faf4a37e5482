/*
 * Stand-in for the Unity engine core (UnityEngine), which no package registry serves. It holds
 * only the members that src/ calls, plus EngineLoop and Input.PressKey, through which a host
 * plays the engine's part: AddComponent runs Awake, EngineLoop.Tick runs Update and LateUpdate on
 * active behaviours and then the due Destroy calls, and a destroyed object compares equal to null.
 * There is no renderer: lights, particles and textures only hold their values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private bool _destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public virtual string name { get; set; } = "";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Like the engine, the object goes at the end of the frame once t has passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj) EngineLoop.Pending.Add((Time.time + t, obj));
        }

        /// <summary>This stand-in has one scene that never unloads, so there is nothing to do.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject can be copied here: any other type fails this cast, while Unity
            // also clones a component together with its GameObject.
            GameObject copy = ((GameObject)(Object)original).Clone(null);
            copy.transform.position = position;
            copy.transform.localRotation = rotation;
            return (T)(Object)copy;
        }

        /// <summary>
        /// Inactive objects, and prefabs that sit in no scene, can be returned here; Unity's
        /// FindFirstObjectByType skips inactive objects by default.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object => Live.OfType<T>().FirstOrDefault(o => o);

        internal virtual void DestroyNow()
        {
            _destroyed = true;
            Live.Remove(this);
        }

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj._destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here: Unity also sends OnEnable or OnDisable to the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            // Awake runs at once even when the GameObject is inactive; Unity waits until the
            // object becomes active.
            EngineLoop.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => _components.Where(c => c).OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return _components.Where(c => c).OfType<T>()
                .Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
        }

        internal void Remove(Component component) => _components.Remove(component);

        /// <summary>Copies this object, its components' fields and its children, and wakes the copies.</summary>
        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(parent == null ? name + "(Clone)" : name) { activeSelf = activeSelf };
            copy.transform.localScale = transform.localScale;
            copy.transform.SetParent(parent, false);
            foreach (Component component in _components.Where(c => c && !(c is Transform)))
            {
                Component clone = component.CloneFor();
                copy.Attach(clone);
                EngineLoop.Send(clone, "Awake");
            }
            foreach (Transform child in transform.Children)
                child.gameObject.Clone(copy.transform);
            return copy;
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component component in _components.ToArray()) component.DestroyNow();
            transform.SetParent(null, false);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal Component CloneFor()
        {
            // The copy is shallow, so fields that point at objects in the original hierarchy still
            // point at the originals; Unity remaps such references to the matching copies.
            var clone = (Component)MemberwiseClone();
            Live.Add(clone);
            return clone;
        }

        internal override void DestroyNow()
        {
            if (!this) return;
            EngineLoop.Send(this, "OnDestroy");
            gameObject.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled sends no OnEnable or OnDisable here, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored, and position is never relative to the parent, so
        /// reparenting moves nothing; Unity keeps the world or the local position as that flag
        /// asks.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.Children.Remove(this);
            this.parent = parent;
            parent?.Children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    /// <summary>
    /// The host's side of the engine: one Tick is one frame.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<(float Due, Object Target)> Pending = new List<(float, Object)>();

        public static void Tick(float deltaTime)
        {
            Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (MonoBehaviour behaviour in Object.Live.OfType<MonoBehaviour>().ToArray())
                    if (behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                        Send(behaviour, message);
            foreach (var due in Pending.Where(p => p.Due <= Time.time).ToArray())
            {
                Pending.Remove(due);
                if (due.Target) due.Target.DestroyNow();
            }
            Input.Pressed.Clear();
        }

        /// <summary>Calls the named engine message on the most derived class that declares it.</summary>
        internal static void Send(Component component, string message)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try
                {
                    method.Invoke(component, null);
                }
                catch (TargetInvocationException ex)
                {
                    // The engine logs an exception from a message and goes on with the next one.
                    Console.Error.WriteLine(ex.InnerException);
                }
                return;
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        /// <summary>Mouse movement of this frame; the host sets it.</summary>
        public static Vector2 mousePositionDelta { get; set; }

        /// <summary>The host presses a key, which reads as down until the end of the next Tick.</summary>
        public static void PressKey(KeyCode key) => Pressed.Add(key);

        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    }

    public enum KeyCode
    {
        None = 0, Quote = 39, Minus = 45, Semicolon = 59, Equals = 61, LeftBracket = 91, RightBracket = 93,
        BackQuote = 96, B = 98, J = 106, K = 107, L = 108, N = 110, F7 = 288, F8 = 289, F9 = 290, F10 = 291
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        /// <summary>The host sets Null to act as a dedicated server.</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.Vulkan;
    }

    public enum LightType { Spot, Directional, Point }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; }
        public float range { get; set; }
        public float intensity { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public class Renderer : Component
    {
    }

    public sealed class TrailRenderer : Renderer
    {
        public Color startColor { get; set; }
    }

    public sealed class LineRenderer : Renderer
    {
        public Color startColor { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        private Color _startColor;

        public MainModule main => new MainModule(this);

        /// <summary>A handle to the live system, as in the engine.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public Color startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }
        }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    /// <summary>There is no GPU: a texture keeps no pixels.</summary>
    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
        }

        public TextureWrapMode wrapMode { get; set; }

        public void SetPixels32(Color32[] colors)
        {
        }

        public void Apply()
        {
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        /// <summary>
        /// The texture, rect and pivot are dropped here, while a Unity sprite keeps them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4, Vulkan = 21 }
}
