// Stand-in for the Unity engine (not Unity's code): objects, components and MonoBehaviour messages,
// with only the members that the program calls. Host.cs runs the frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine;

#pragma warning disable 660, 661
public class Object
{
    static int _nextId;
    int _id = ++_nextId;
    internal bool destroyed;

    public string name { get; set; }
    public int GetInstanceID() => _id;

    // As in Unity, a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b) =>
        a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    /// <summary>
    /// Destroys at once here; Unity delays destruction until the end of the current frame.
    /// </summary>
    public static void Destroy(Object obj) => obj?.DestroyNow();
    internal virtual void DestroyNow() => destroyed = true;

    /// <summary>
    /// Makes a shallow copy here that shares the original's component list and is not added to
    /// live; Unity clones a GameObject with its components and children.
    /// </summary>
    public static T Instantiate<T>(T original) where T : Object
    {
        var copy = (T)original.MemberwiseClone();
        copy._id = ++_nextId;
        return copy;
    }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> live = new();
    internal readonly List<Component> components = new();

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        live.Add(this);
    }

    // Awake and OnEnable run inside AddComponent on an active GameObject.
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        if (activeSelf) (component as MonoBehaviour)?.Enable();
        return component;
    }

    public void SetActive(bool value)
    {
        if (activeSelf == value || destroyed) return;
        activeSelf = value;
        foreach (var b in Behaviours())
            if (value) b.Enable(); else b.Disable();
    }

    internal List<MonoBehaviour> Behaviours() => components.OfType<MonoBehaviour>().ToList();

    internal override void DestroyNow()
    {
        if (destroyed) return;
        foreach (var b in Behaviours()) b.DestroyNow();
        destroyed = true;
        live.Remove(this);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() where T : Component => gameObject.components.OfType<T>().FirstOrDefault();
}

public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 localScale = new(1, 1, 1);

    public Vector3 eulerAngles
    {
        get => rotation.eulerAngles;
        set => rotation = Quaternion.Euler(value);
    }
}

public class MonoBehaviour : Component
{
    static readonly Dictionary<(Type, string), MethodInfo> Messages = new();
    bool _awake, _enabled;
    internal bool started;

    internal bool Running => _enabled && !destroyed && gameObject.activeSelf;

    internal void Enable()
    {
        if (!_awake) { _awake = true; Send("Awake"); }
        if (_enabled || destroyed || gameObject.destroyed) return;
        _enabled = true;
        Send("OnEnable");
    }

    internal void Disable()
    {
        if (!_enabled) return;
        _enabled = false;
        Send("OnDisable");
    }

    internal override void DestroyNow()
    {
        if (destroyed) return;
        Disable();
        destroyed = true;
        if (_awake) Send("OnDestroy");
        gameObject.components.Remove(this);
    }

    // Calls a message method of the script's class, private ones included, as Unity does.
    internal void Send(string message)
    {
        var key = (GetType(), message);
        if (!Messages.TryGetValue(key, out var method))
            Messages[key] = method = GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
        method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
}

public class ScriptableObject : Object
{
    /// <summary>
    /// Only constructs the object here; Unity also sends Awake and OnEnable to the new instance.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}

public class TextAsset : Object
{
    public TextAsset(string text) => this.text = text;
    public string text { get; }
}

public class Texture2D : Object
{
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
    public int width { get; private set; }
    public int height { get; private set; }

    // Takes PNG data (its size read from the IHDR chunk) and refuses other bytes.
    public bool LoadImage(byte[] data)
    {
        // Reads only PNG here; Unity's LoadImage also takes JPG.
        byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(signature)) return false;
        width = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
        height = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
        return true;
    }
}

public class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
}

public static class Resources
{
    // Only text assets exist here: a file named after the path, any extension, under the output's Resources folder.
    public static T Load<T>(string path) where T : Object
    {
        // Any type but TextAsset gives null here, while Unity also loads other asset types.
        if (typeof(T) != typeof(TextAsset)) return null;
        var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
        var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
        return file == null ? null : (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
    }
}

public static class JsonUtility
{
    static readonly JsonSerializerOptions Options = new() { IncludeFields = true };
    public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
}

public static class Debug
{
    public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
}
