// Stand-in for the Unity engine: vector math, the clock, and a scene of game objects in a tree.
using System.Numerics;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

/// <summary>
/// == here compares each component exactly; Unity's == treats vectors as equal when their
/// difference's squared length is below about 1e-10.
/// </summary>
public readonly record struct Vector3(float x, float y, float z)
{
    public static Vector3 up => new(0f, 1f, 0f);
    public float sqrMagnitude => Dot(this, this);
    public Vector3 normalized => sqrMagnitude > 1e-10f ? this / MathF.Sqrt(sqrMagnitude) : default;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

    public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    /// <summary>
    /// A zero planeNormal divides by zero and gives NaN; Unity returns vector unchanged when the
    /// normal's squared length is below Mathf.Epsilon.
    /// </summary>
    public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal) => vector - planeNormal * (Dot(vector, planeNormal) / planeNormal.sqrMagnitude);
    private static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    public override string ToString() => $"({x}, {y}, {z})";
}

public static class Mathf
{
    public static T Min<T>(T a, T b) where T : INumber<T> => T.Min(a, b);
    public static T Max<T>(T a, T b) where T : INumber<T> => T.Max(a, b);
}

public static class Time
{
    /// <summary>
    /// Plain fields that change only when assigned; in Unity they are read-only properties the
    /// engine advances each frame.
    /// </summary>
    public static float unscaledTime, deltaTime, unscaledDeltaTime;
}

public class Object
{
    private static readonly List<Object> _sceneObjects = new();
    private static int _lastInstanceId;
    /// <summary>
    /// IDs count up from 1 in creation order; Unity gives no such sequence, and objects created at
    /// runtime usually get negative IDs.
    /// </summary>
    private readonly int _instanceId = ++_lastInstanceId;

    protected Object() => _sceneObjects.Add(this);

    public int GetInstanceID() => _instanceId;

    /// <summary>
    /// Returns every object created since the last UnloadScene, in creation order; Unity skips
    /// inactive objects and promises no order.
    /// </summary>
    public static Il2CppArrayBase<T> FindObjectsOfType<T>() where T : Object => new(_sceneObjects.OfType<T>().ToArray());

    public static void UnloadScene() => _sceneObjects.Clear();
}

public sealed class GameObject : Object
{
    private readonly List<Component> _components = new();

    public GameObject() => transform = AddComponent<Transform>();

    public Transform transform { get; }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new() { gameObject = this };
        _components.Add(component);
        return component;
    }

    internal IEnumerable<T> Components<T>() => _components.OfType<T>();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponentInChildren<T>() => ComponentsOn<T>(Downward(transform)).FirstOrDefault();
    public T GetComponentInParent<T>() => ComponentsOn<T>(Upward(transform)).FirstOrDefault();
    /// <summary>
    /// includeInactive is ignored, as nothing here can be inactive.
    /// </summary>
    public Il2CppArrayBase<T> GetComponentsInChildren<T>(bool includeInactive) => new(ComponentsOn<T>(Downward(transform)).ToArray());

    private static IEnumerable<T> ComponentsOn<T>(IEnumerable<Transform> transforms) => transforms.SelectMany(t => t.gameObject.Components<T>());

    private static IEnumerable<Transform> Downward(Transform t) => t.Children.SelectMany(Downward).Prepend(t);

    private static IEnumerable<Transform> Upward(Transform t) => t == null ? [] : Upward(t.parent).Prepend(t);
}

public class MonoBehaviour : Component { }

public sealed class Transform : Component
{
    /// <summary>
    /// Each transform keeps its own position, so children stay put when a parent moves; in Unity
    /// position is world space and children follow.
    /// </summary>
    public Vector3 position { get; set; }
    public Transform parent { get; private set; }
    internal List<Transform> Children { get; } = new();

    public void SetParent(Transform newParent)
    {
        parent = newParent;
        // The old parent keeps this transform in its Children, so a reparented one is found under
        // both; Unity removes it from the old parent.
        newParent?.Children.Add(this);
    }
}
