// Stands in for the Unity engine: scene objects, components and the transform hierarchy.
using System.Collections.Generic;
using N = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// There is no == override as in Unity, so a destroyed object still compares unequal to null,
    /// and only the internal destroyed flag marks it.
    /// </summary>
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;
        /// <summary>Takes effect at the end of the frame, as in the engine.</summary>
        public static void Destroy(Object obj) { if (obj != null) Engine.doomed.Add(obj); }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube }
    public enum Space { World, Self }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject(string name) { this.name = name; transform = Add(new Transform()); Engine.objects.Add(this); }
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component, new() => Add(new T());
        T Add<T>(T component) where T : Component { component.gameObject = this; components.Add(component); component.Added(); return component; }
        public T GetComponent<T>() where T : class { foreach (var c in components) if (c is T found) return found; return null; }
        /// <summary>A primitive with a MeshRenderer and a Collider of its size: capsule and cylinder are two units tall.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Unlike Unity, no MeshFilter is added and the collider is this stub's box-only
            // Collider, so GetComponent<MeshFilter>() gives null.
            var o = new GameObject(type.ToString()); o.AddComponent<MeshRenderer>();
            o.AddComponent<Collider>().extents = type is PrimitiveType.Cube or PrimitiveType.Sphere ? Vector3.one * .5f : new Vector3(.5f, 1, .5f);
            return o;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        internal virtual void Added() { }
    }

    public class Behaviour : Component { public bool enabled { get; set; } = true; }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        /// <summary>
        /// Unity calls Awake and OnEnable on adding. Here the behaviour is only listed for
        /// Engine.Frame, which sends Start before its first Update.
        /// </summary>
        internal override void Added() => Engine.behaviours.Add(this);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        internal N.Matrix4x4 localToWorld => N.Matrix4x4.CreateScale(localScale.N) * N.Matrix4x4.CreateFromQuaternion(localRotation.q) * N.Matrix4x4.CreateTranslation(localPosition.N) * (parent == null ? N.Matrix4x4.Identity : parent.localToWorld);
        public Vector3 position
        {
            get => parent == null ? localPosition : Vector3.From(N.Vector3.Transform(localPosition.N, parent.localToWorld));
            set { if (parent == null) localPosition = value; else { N.Matrix4x4.Invert(parent.localToWorld, out var toLocal); localPosition = Vector3.From(N.Vector3.Transform(value.N, toLocal)); } }
        }
        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 p = position; Quaternion r = rotation;
            parent?.children.Remove(this); parent = newParent; newParent?.children.Add(this);
            if (worldPositionStays) { position = p; rotation = r; }
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation *= Quaternion.Euler(x, y, z);
            else rotation = Quaternion.Euler(x, y, z) * rotation;
        }
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
    }
}
