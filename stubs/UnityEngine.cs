// Stand-in for Unity's UnityEngine, which no registry serves: a plain model of game objects, their
// hierarchy and active state, components and their messages, frames and renderers. It draws nothing,
// and rotation is not modelled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private bool _destroyed;

    public virtual string name { get; set; }

    /// <summary>Unity's check: a destroyed object counts as null.</summary>
    public static implicit operator bool(Object obj) => obj is not null && !obj._destroyed;

    public static bool operator ==(Object a, Object b) => a || b ? ReferenceEquals(a, b) : true;

    public static bool operator !=(Object a, Object b) => !(a == b);

    public override bool Equals(object other) => base.Equals(other);

    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// Destruction happens at once in this stub and sends no OnDisable or OnDestroy, unlike Unity,
    /// which waits until the end of the current frame and calls both.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj)
        {
            obj.Kill();
        }
    }

    internal virtual void Kill() => _destroyed = true;

    /// <summary>Copies the hierarchy with its components ("(Clone)" on the root's name), then wakes them.</summary>
    public static GameObject Instantiate(GameObject original)
    {
        GameObject copy = original.Copy(null);
        copy.name += "(Clone)";
        foreach (MonoBehaviour behaviour in copy.GetComponentsInChildren<MonoBehaviour>(true))
        {
            behaviour.Wake();
        }

        return copy;
    }
}

public enum PrimitiveType
{
    Cube,
}

public sealed class GameObject : Object
{
    internal readonly List<Component> Components = [];
    private bool _active = true;

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Components.Add(transform);
    }

    public Transform transform { get; }
    public int layer { get; set; }
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

    /// <summary>A unit cube at the object's position, drawn with the default material.</summary>
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        GameObject primitive = new(type.ToString());
        primitive.AddComponent<MeshRenderer>().sharedMaterial =
            new Material { name = "Default-Material", shader = new Shader { name = "Standard" } };
        return primitive;
    }

    /// <summary>Activating runs OnEnable on the behaviours that it brings into the active hierarchy.</summary>
    public void SetActive(bool value)
    {
        // Deactivating sends no OnDisable in this stub, unlike Unity, which calls it on each
        // behaviour that leaves the active hierarchy.
        bool was = activeInHierarchy;
        _active = value;
        if (!was && activeInHierarchy)
        {
            foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>())
            {
                behaviour.Send("OnEnable");
            }
        }
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>Runs Awake, then OnEnable when the object is active.</summary>
    public Component AddComponent(Type type)
    {
        Component component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        Components.Add(component);
        (component as MonoBehaviour)?.Wake();
        return component;
    }

    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

    /// <summary>This object and those below it, skipping inactive ones unless told otherwise.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        => (includeInactive || activeInHierarchy ? Tree(includeInactive) : Enumerable.Empty<GameObject>())
            .SelectMany(obj => obj.Components.OfType<T>()).ToArray();

    private IEnumerable<GameObject> Tree(bool includeInactive)
        => new[] { this }.Concat(transform.Children
            .Where(child => includeInactive || child.gameObject._active)
            .SelectMany(child => child.gameObject.Tree(includeInactive)));

    internal override void Kill()
    {
        base.Kill();
        transform.SetParent(null);
        Components.ForEach(component => component.Kill());
        foreach (Transform child in transform)
        {
            child.gameObject.Kill();
        }
    }

    internal GameObject Copy(Transform parent)
    {
        GameObject copy = new(name) { layer = layer, _active = _active };
        copy.transform.SetParent(parent, false);
        copy.transform.localPosition = transform.localPosition;
        copy.transform.localScale = transform.localScale;
        foreach (Component component in Components.Skip(1))
        {
            Component clone = (Component)component.Clone();
            clone.gameObject = copy;
            copy.Components.Add(clone);
        }

        foreach (Transform child in transform)
        {
            child.gameObject.Copy(copy.transform);
        }

        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    /// <summary>This object or the nearest active parent holding a T.</summary>
    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; t; t = t.parent)
        {
            if (t.gameObject.activeInHierarchy && t.GetComponent<T>() is T found)
            {
                return found;
            }
        }

        return default;
    }

    internal object Clone() => MemberwiseClone();
}

public sealed class Transform : Component, IEnumerable
{
    internal readonly List<Transform> Children = [];

    public Transform parent { get; private set; }
    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = new(1, 1, 1);
    public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, localScale) : localScale;

    public Vector3 position
    {
        get => parent ? parent.position + Vector3.Scale(parent.lossyScale, localPosition) : localPosition;
        set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
    }

    public Vector3 InverseTransformPoint(Vector3 point) => Vector3.Divide(point - position, lossyScale);

    public void SetParent(Transform newParent, bool worldPositionStays = true)
    {
        Vector3 world = position, scale = lossyScale;
        parent?.Children.Remove(this);
        parent = newParent;
        newParent?.Children.Add(this);
        if (worldPositionStays)
        {
            position = world;
            localScale = newParent ? Vector3.Divide(scale, newParent.lossyScale) : scale;
        }
    }

    /// <summary>A direct child of that name, or null.</summary>
    public Transform Find(string childName) => Children.FirstOrDefault(child => child.name == childName);

    public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
}

public class MonoBehaviour : Component
{
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private static readonly List<MonoBehaviour> Live = [];

    internal void Wake()
    {
        Live.Add(this);
        Send("Awake");
        if (gameObject.activeInHierarchy)
        {
            Send("OnEnable");
        }
    }

    internal void Send(string message)
        => GetType().GetMethod(message, Flags, null, Type.EmptyTypes, null)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

    /// <summary>One frame: Update on each behaviour of an active object.</summary>
    internal static void Frame()
    {
        // Only Update is sent here. This stub never runs Start, LateUpdate or coroutines, and has
        // no enabled flag on behaviours, unlike Unity.
        Live.RemoveAll(behaviour => !behaviour);
        foreach (MonoBehaviour behaviour in Live.ToList())
        {
            if (behaviour && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.Send("Update");
            }
        }
    }
}

public static class Time
{
    /// <summary>
    /// This clock moves only when Step is called, unlike Unity's, which follows real time from
    /// startup.
    /// </summary>
    public static float unscaledTime { get; private set; }

    /// <summary>The stand-in's frame step: advances the clock, then runs one frame.</summary>
    internal static void Step(float seconds)
    {
        unscaledTime += seconds;
        MonoBehaviour.Frame();
    }
}

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
    public Material sharedMaterial { get; set; }

    /// <summary>There are no cameras: a renderer is seen while it is enabled and active.</summary>
    public bool isVisible => enabled && gameObject.activeInHierarchy;

    /// <summary>A unit cube at the object's position, times its world scale.</summary>
    public Bounds bounds => new(transform.position, transform.lossyScale);
}

public sealed class MeshRenderer : Renderer
{
}

public sealed class Material : Object
{
    public Shader shader { get; set; }
}

public sealed class Shader : Object
{
    /// <summary>
    /// Always true in this stub, unlike Unity, where it depends on the graphics hardware.
    /// </summary>
    public bool isSupported => true;
}

public struct LayerMask
{
    /// <summary>Only layer 0 has a name here: nothing is put on another layer.</summary>
    public static string LayerToName(int layer) => layer == 0 ? "Default" : "";
}

public struct Vector3(float x, float y, float z)
{
    public float x = x;
    public float y = y;
    public float z = z;

    public static Vector3 zero => default;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

    public static Vector3 Min(Vector3 a, Vector3 b) => new(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));

    public static Vector3 Max(Vector3 a, Vector3 b) => new(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

    public static float Distance(Vector3 a, Vector3 b)
    {
        Vector3 d = a - b;
        return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
    }

    internal static Vector3 Divide(Vector3 a, Vector3 b) => new(a.x / b.x, a.y / b.y, a.z / b.z);
}

public struct Bounds(Vector3 center, Vector3 size)
{
    private Vector3 _min = center - size * 0.5f;
    private Vector3 _max = center + size * 0.5f;

    public Vector3 center => (_min + _max) * 0.5f;
    public Vector3 size => _max - _min;

    public void Encapsulate(Bounds other)
    {
        _min = Vector3.Min(_min, other._min);
        _max = Vector3.Max(_max, other._max);
    }
}
