// Stand-in for the Unity engine; the host moves Time and calls Start and Update.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal static readonly List<GameObject> scene = new();

    public virtual string name { get; set; }

    /// <summary>
    /// Every component is found whether active or not, and GameObjects never are, since only
    /// components are searched. Unity skips inactive objects and can return GameObjects.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object => scene.SelectMany(g => g.components).OfType<T>().ToArray();

    public static GameObject Instantiate(GameObject original, Transform parent = null)
    {
        // The copy keeps the original's name, runs no Awake, and its shallow field copies still
        // point into the original. Unity adds (Clone) to the name, runs Awake and remaps
        // references within the copied hierarchy.
        var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
        copy.transform.SetParent(parent);
        copy.transform.localPosition = original.transform.localPosition;
        foreach (Component component in original.components.Skip(1)) copy.Add((Component)component.MemberwiseClone());
        foreach (Transform child in original.transform) Instantiate(child.gameObject, copy.transform);
        return copy;
    }

    public static void Destroy(Object obj)
    {
        // Passing a Component throws on this cast, and removal is immediate. Unity destroys just
        // that component, at the end of the frame.
        var gameObject = (GameObject)obj;
        gameObject.transform.SetParent(null);
        foreach (Transform transform in gameObject.GetComponentsInChildren<Transform>()) scene.Remove(transform.gameObject);
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    public string tag = "Untagged";
    public int layer;

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        Add(new Transform());
        scene.Add(this);
    }

    public Transform transform => (Transform)components[0];

    internal Component Add(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    // Runs the new component's Awake, as Unity does.
    public T AddComponent<T>() where T : Component, new()
    {
        var component = (T)Add(new T());
        typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(component, null);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

    public T[] GetComponentsInChildren<T>() => components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();

    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject;

    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    public Transform parent { get; private set; }
    public Vector3 localPosition;
    public Quaternion localRotation;

    public Vector3 position
    {
        // Parent rotation and scale are ignored here, whereas Unity applies them.
        get => parent == null ? localPosition : parent.position + localPosition;
        set => localPosition = parent == null ? value : value - parent.position;
    }

    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    public Transform Find(string childName) => children.FirstOrDefault(child => child.name == childName);

    public List<Transform>.Enumerator GetEnumerator() => children.GetEnumerator();
}

public class MonoBehaviour : Component { }

public class Collider : Component
{
    public bool isTrigger;
}

public class BoxCollider : Collider
{
    public Vector3 size;
}

public class MeshRenderer : Component { }

public class AudioClip : Object
{
    public float length;
}

public class AudioSource : Component
{
    public AudioClip clip;
    public float volume, spatialBlend, minDistance, maxDistance;
    private float end;

    public bool isPlaying => Time.time < end;

    public void Play() => end = Time.time + clip.length;
}

public static class Time
{
    public static float deltaTime, time;
}

public static class Random
{
    private static readonly System.Random random = new();

    /// <summary>
    /// max is never returned here, whereas Unity's float overload can return it.
    /// </summary>
    public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);

    public static int Range(int min, int max) => random.Next(min, max);
}

public static class Mathf
{
    public static float Clamp01(float value) => System.Math.Clamp(value, 0f, 1f);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => default;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

    public static float Distance(Vector3 a, Vector3 b) => System.MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

    public override string ToString() => $"({x}, {y}, {z})";
}

public struct Quaternion
{
    /// <summary>
    /// This value is all zeros, unlike Unity's identity, whose w is 1.
    /// </summary>
    public static Quaternion identity => default;
}

// Lines: "Type name [length]" an asset, " field name Components" its prefab, "  name Components" a child.
public class AssetBundle
{
    private readonly List<Object> assets = new();

    public static AssetBundle LoadFromFile(string path)
    {
        if (!File.Exists(path)) return null;
        var bundle = new AssetBundle();
        GameObject prefab = null;
        foreach (string line in File.ReadAllLines(path).Where(line => !line.StartsWith("#")))
        {
            string[] words = line.Trim().Split(' ');
            Object asset = bundle.assets.LastOrDefault();
            if (line.StartsWith("  ")) Build(words).transform.SetParent(prefab.transform);
            else if (line.StartsWith(" ")) asset.GetType().GetField(words[0]).SetValue(asset, prefab = Build(words.Skip(1).ToArray()));
            else
            {
                bundle.assets.Add(asset = (Object)Create(words[0]));
                asset.name = words[1];
                if (asset is AudioClip clip) clip.length = float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        return bundle;
    }

    private static object Create(string typeName) => System.Activator.CreateInstance(typeof(Object).Assembly.GetTypes().First(type => type.Name == typeName));

    private static GameObject Build(string[] words)
    {
        var gameObject = new GameObject(words[0]);
        Object.scene.Remove(gameObject);
        foreach (string componentName in words.Skip(1)) gameObject.Add((Component)Create(componentName));
        return gameObject;
    }

    public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(asset => asset.name == name);

    public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
}
