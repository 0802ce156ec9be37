// Stand-in for the Unity engine (UnityEngine), not the engine itself: only the members that the
// scripts call, with the scene, the frame loop and the messages that their jobs rest on. No
// rendering, physics or raycasts. StandIn holds this stand-in's own calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's own calls: what the engine does between frames.
    /// </summary>
    public static class StandIn
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        /// <summary>
        /// Runs one frame: Start once before a behaviour's first Update, then Update, on active,
        /// enabled behaviours.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            var behaviours = objects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (var behaviour in behaviours)
            {
                if (behaviour.destroyed || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy)
                    continue;
                // Each behaviour's Start runs just before its own Update, whereas Unity runs all
                // pending Start calls of a frame before any Update. A behaviour added during the
                // frame waits for the next one.
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
                behaviour.Send("Update");
            }
        }

        /// <summary>
        /// Destroys every object of the scene, as unloading it does.
        /// </summary>
        public static void ClearScene()
        {
            foreach (var go in objects.ToList())
                Object.Destroy(go);
        }
    }

    /// <summary>
    /// A behaviour in the frame loop that steps callbacks until they return true; DOTween and
    /// UniTask run on it.
    /// </summary>
    internal class FrameCallbacks : MonoBehaviour
    {
        private static FrameCallbacks instance;
        private readonly List<Func<bool>> steps = new List<Func<bool>>();

        public static void Add(Func<bool> step)
        {
            if (instance == null)
                instance = new GameObject("[FrameCallbacks]").AddComponent<FrameCallbacks>();
            instance.steps.Add(step);
        }

        private void Update()
        {
            foreach (var step in steps.ToList())
            {
                if (step())
                    steps.Remove(step);
            }
        }
    }

    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        internal Object Copy() => (Object)MemberwiseClone();

        /// <summary>
        /// A destroyed object equals null, as in Unity.
        /// </summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.destroyed, yNull = y is null || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Clones a GameObject with its children and its components' fields, under the parent.
        /// References inside the clone point into it; listeners added at run time are not copied.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<object, object>();
            // Only a GameObject can be cloned here, and a component throws InvalidCastException.
            // Unity clones the component's GameObject and returns the copied component.
            var copy = GameObject.Clone((GameObject)(Object)original, map);
            foreach (var component in map.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != null; type = type.BaseType)
                {
                    // Fields are copied shallowly: a list or array stays shared between original
                    // and clone, and unserialized fields keep their values. Unity gives the clone
                    // its own serialized copies and leaves unserialized fields at their initial
                    // values.
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        if (value is UnityEventBase)
                            field.SetValue(component, Activator.CreateInstance(value.GetType()));
                        else if (value != null && map.TryGetValue(value, out var mapped))
                            field.SetValue(component, mapped);
                    }
                }
                if (component is MonoBehaviour behaviour)
                    behaviour.awoken = behaviour.started = behaviour.live = false;
            }
            copy.transform.SetParent(parent, false);
            return (T)(Object)copy;
        }

        /// <summary>
        /// Destroys at once: OnDisable and OnDestroy run, and the object leaves the scene.
        /// Destroying twice does nothing.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
                return;
            if (obj is GameObject go)
            {
                // Unity defers destruction to the end of the frame; here the callbacks run, and
                // the object compares equal to null, before Destroy returns.
                foreach (var behaviour in go.Behaviours(false))
                {
                    if (behaviour.live)
                        behaviour.Disable();
                    if (behaviour.awoken)
                        behaviour.Send("OnDestroy");
                }
                foreach (var child in go.Tree(false).ToList())
                {
                    child.components.ForEach(component => component.destroyed = true);
                    child.destroyed = true;
                    StandIn.objects.Remove(child);
                }
            }
            // Destroying a component only marks it. It stays in its GameObject's list, gets no
            // OnDisable or OnDestroy, and GetComponent still returns it, though it compares equal
            // to null; Unity removes it.
            obj.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return StandIn.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            StandIn.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// A RectTransform takes the place of the Transform, as in Unity.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = Activator.CreateInstance<T>();
            component.gameObject = this;
            if (component is Transform replacement)
            {
                replacement.parent = transform.parent;
                components[0] = replacement;
            }
            else
            {
                components.Add(component);
            }
            Awaken();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => Tree(true).SelectMany(go => go.components).OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (value == active)
                return;
            if (!value && activeInHierarchy)
            {
                foreach (var behaviour in Behaviours(true).Where(b => b.live))
                    behaviour.Disable();
            }
            active = value;
            Awaken();
        }

        /// <summary>
        /// Calls the named method, public or not, on every behaviour of this GameObject, with the
        /// value converted to its parameter type.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            // The value goes through Convert.ChangeType, so the text "3" reaches an int parameter,
            // where Unity passes the value as it is. Inactive objects receive it too, unlike in
            // Unity.
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
                received |= behaviour.Send(methodName, value);
            if (!received)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        /// <summary>
        /// Awake runs once, when the component's GameObject is first active in the hierarchy;
        /// OnEnable then, and each time it is active again.
        /// </summary>
        internal void Awaken()
        {
            if (!activeInHierarchy)
                return;
            foreach (var behaviour in Behaviours(true))
            {
                if (!behaviour.awoken && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.awoken = true;
                    behaviour.Send("Awake");
                }
                if (!behaviour.live && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.live = true;
                    behaviour.Send("OnEnable");
                }
            }
        }

        internal IEnumerable<GameObject> Tree(bool activeOnly)
        {
            if (activeOnly && !active)
                yield break;
            yield return this;
            foreach (Transform child in transform)
            {
                foreach (var go in child.gameObject.Tree(activeOnly))
                    yield return go;
            }
        }

        internal List<MonoBehaviour> Behaviours(bool activeOnly)
        {
            return Tree(activeOnly).ToList().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
        }

        internal static GameObject Clone(GameObject source, Dictionary<object, object> map)
        {
            var copy = (GameObject)source.Copy();
            map[source] = copy;
            copy.components = source.components.Select(c => (Component)(map[c] = c.Copy())).ToList();
            StandIn.objects.Add(copy);
            foreach (Transform child in source.transform)
                Clone(child.gameObject, map);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parent;
        public Vector3 localScale = Vector3.one;

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent = parent;
            gameObject.Awaken();
        }

        public IEnumerator GetEnumerator()
        {
            // Children come in the order their GameObjects were created, not in sibling order; in
            // Unity a child reparented by SetParent becomes the last.
            return StandIn.objects.Where(go => go.transform.parent == this).Select(go => go.transform).ToList().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot;
        public Vector2 sizeDelta;

        /// <summary>
        /// The rect is sizeDelta placed at the origin; in Unity its size also depends on the
        /// anchors, and its x and y come from the pivot.
        /// </summary>
        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field: changing it runs no OnEnable or OnDisable, as Unity's enabled
        /// property does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool live;

        internal void Disable()
        {
            live = false;
            Send("OnDisable");
        }

        internal bool Send(string method, object value = null)
        {
            var target = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (target == null)
                return false;
            var parameters = target.GetParameters();
            var arguments = parameters.Length == 0 ? null : new[] { Convert.ChangeType(value, parameters[0].ParameterType, CultureInfo.InvariantCulture) };
            target.Invoke(this, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            return true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable runs on the new instance, unlike Unity's CreateInstance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    /// <summary>
    /// Lays out each RectTransform that has a VerticalLayoutGroup and a ContentSizeFitter: its
    /// height becomes the sum of its active children's heights plus the spacing between them.
    /// </summary>
    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
            // Layout happens only when this is called. It ignores padding and takes each child's
            // own height in place of its preferred height, whereas Unity also lays out every frame
            // before drawing.
            foreach (var go in StandIn.objects.Where(go => go.transform.parent == null).ToList())
                Layout(go.transform);
        }

        private static void Layout(Transform transform)
        {
            var children = transform.Cast<Transform>().ToList();
            children.ForEach(Layout);
            var group = transform.GetComponent<VerticalLayoutGroup>();
            var fitter = transform.GetComponent<ContentSizeFitter>();
            if (transform is RectTransform rect && group != null && fitter?.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
            {
                var shown = children.Where(child => child.gameObject.activeSelf).OfType<RectTransform>().ToList();
                float height = shown.Sum(child => child.rect.height) + group.spacing * Math.Max(0, shown.Count - 1);
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
            }
        }
    }

    public class AudioSource : Behaviour
    {
        public Audio.AudioMixerGroup outputAudioMixerGroup;
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public enum TextureWrapMode
    {
        Repeat
    }

    public class Texture2D : Object
    {
        public TextureWrapMode wrapMode;

        public Texture2D(int width, int height)
        {
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader; Unity's Shader.Find returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Texture2D mainTexture;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public Vector2 mainTextureOffset;

        public Material(Shader shader)
        {
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);

        public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public enum TextAnchor
    {
        MiddleLeft
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        public static float Abs(float f) => Math.Abs(f);

        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            return string.Concat(new[] { color.r, color.g, color.b }.Select(c => ((int)Math.Round(Mathf.Clamp01(c) * 255f)).ToString("X2")));
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying => true;
    }

    /// <summary>
    /// Unity's console: the log goes to standard error, apart from what the screen shows.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is dropped, so AddComponent adds no required component, unlike Unity.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class SerializeField : Attribute
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;

        public void RemoveListener(UnityAction call) => calls -= call;

        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private UnityAction<T0> calls;

        public void AddListener(UnityAction<T0> call) => calls += call;

        public void RemoveListener(UnityAction<T0> call) => calls -= call;

        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}
