// Stand-in for Unity's engine: objects, components, transforms, the scene and its frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool destroyed;
        internal bool kept;

        private static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static void DestroyImmediate(Object o) => Destroy(o);
        /// <summary>
        /// Acts at once here, running OnDestroy and removing the object; Unity's Destroy waits
        /// until after the current frame's updates.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o) return;
            if (o is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>()) Destroy(behaviour);
                gameObject.transform.SetParent(null, false);
                Scene.Objects.Remove(gameObject);
            }
            if (o is Component component)
            {
                (component as MonoBehaviour)?.Call("OnDestroy");
                component.gameObject.components.Remove(component);
            }
            o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o) => o.kept = true;

        /// <summary>
        /// A component is shallow-cloned alone here; Unity instead copies its whole GameObject and
        /// returns the copied component.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object =>
            original is GameObject gameObject ? (T)(Object)Copy(gameObject, null) : (T)original.MemberwiseClone();

        private static GameObject Copy(GameObject original, Transform parent)
        {
            // The copy keeps the original's name; Unity appends "(Clone)" to it.
            GameObject copy = new GameObject(original.name)
            { layer = original.layer, tag = original.tag, activeSelf = original.activeSelf };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            // Clones keep the original's awake and started flags, so a copied behaviour that
            // already ran Awake or Start never runs them again; Unity runs them for each active
            // copy.
            foreach (Component component in original.components.Skip(1))
                copy.Attach((Component)component.MemberwiseClone());
            foreach (Transform child in original.transform.children) Copy(child.gameObject, copy.transform);
            return copy;
        }
    }

    // The stand-in's own: the one scene of the process and its frame loop.
    public static class Scene
    {
        public static readonly List<GameObject> Objects = new List<GameObject>();

        public static void Run(int frames)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                Time.deltaTime = 1f / 60f;
                Time.unscaledTime += Time.deltaTime;
                foreach (MonoBehaviour behaviour in Objects.Where(o => o.activeInHierarchy)
                    .SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList())
                    if (behaviour && behaviour.gameObject.activeInHierarchy) behaviour.Tick();
            }
        }

        // Empties the scene but for what DontDestroyOnLoad keeps.
        public static void Clear()
        {
            foreach (GameObject root in Objects.Where(o => !o.kept && o.transform.parent == null).ToList())
                Object.Destroy(root);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public enum PrimitiveType { Sphere, Cylinder, Cube }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public string tag = "Untagged";
        internal bool activeSelf = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            Scene.Objects.Add(this);
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject primitive = new GameObject(type.ToString());
            Mesh mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero,
                type == PrimitiveType.Cylinder ? new Vector3(1, 2, 1) : new Vector3(1, 1, 1)) };
            primitive.AddComponent<MeshFilter>().sharedMesh = mesh;
            primitive.AddComponent<MeshRenderer>();
            // Spheres and cylinders get a MeshCollider and no renderer gets a material here; Unity
            // gives a SphereCollider or CapsuleCollider and the default material.
            if (type == PrimitiveType.Cube) primitive.AddComponent<BoxCollider>();
            else primitive.AddComponent<MeshCollider>().sharedMesh = mesh;
            return primitive;
        }

        /// <summary>
        /// Whole names only; Unity also reads a name containing '/' as a path through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name) =>
            Scene.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        public bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag; Unity also sends OnEnable or OnDisable and, on first activation,
        /// Awake.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string value) => tag == value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy) (component as MonoBehaviour)?.Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        internal T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(o => o.components.OfType<T>()).ToArray();
        private IEnumerable<GameObject> Tree(bool includeInactive) =>
            !includeInactive && !activeInHierarchy ? Enumerable.Empty<GameObject>()
            : new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree(includeInactive)));

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class MonoBehaviour : Component
    {
        private bool awake, started;

        internal void Wake()
        {
            if (awake) return;
            awake = true;
            Call("Awake");
        }

        internal void Tick()
        {
            Wake();
            if (!started) { started = true; Call("Start"); }
            Call("Update");
        }

        // As Unity does, an exception in a message is printed and the frame goes on.
        internal void Call(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(this, null);
            }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent => parentTransform;

        /// <summary>
        /// Keeps world position and rotation but not world scale, which Unity also keeps by
        /// changing localScale.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 oldPosition = position;
            Quaternion oldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) { position = oldPosition; rotation = oldRotation; }
        }

        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);

        public Vector3 position
        {
            get => parent != null ? parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = parent != null ? parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parent != null ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent != null ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 lossyScale => parent != null ? Vector3.Scale(parent.lossyScale, localScale) : localScale;
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent != null ? parent.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(localRotation)
                * ((parent != null ? parent.InverseTransformPoint(point) : point) - localPosition);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }

        public bool IsChildOf(Transform ancestor)
        {
            for (Transform t = this; t != null; t = t.parent)
                if (t == ancestor) return true;
            return false;
        }
    }
}
