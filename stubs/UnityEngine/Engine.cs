// Stands in for the Unity engine: objects, components, transforms, the frame loop and scene loading.
using System.Collections;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject can be instantiated in this stub, and a component argument fails
            // the cast; Unity instead copies the component's GameObject and returns the matching
            // component. The copy also keeps the original name here, where Unity appends
            // "(Clone)".
            var copy = Clone((GameObject)(Object)original, parent);
            Engine.Awake(copy);
            return (T)(Object)copy;
        }

        static GameObject Clone(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer, activeSelf = original.activeSelf };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (var component in original.components.Where(c => c is not Transform))
            {
                // Each component is copied field by field, so references to objects inside the
                // original hierarchy still point at the original; Unity redirects such references
                // to the matching copies.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (var child in original.transform.children) Clone(child.gameObject, copy.transform);
            return copy;
        }

        public static void Destroy(Object o) => Engine.doomed.Add(o);

        public static void DontDestroyOnLoad(Object o)
        {
            // Here a child object is kept by keeping its root. Unity only honours this for root
            // objects, and for any other object it warns.
            var t = o is GameObject g ? g.transform : ((Component)o).transform;
            while (t.parent != null) t = t.parent;
            Engine.kept.Add(t.gameObject);
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        internal List<Component> components = new();
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here; Unity also sends OnEnable or OnDisable to the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// An undefined tag just gives an empty array here, whereas Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            Engine.Tree(gameObject).Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);
        public void Invoke(string method, float time) => StartCoroutine(Later(method, time));

        IEnumerator Later(string method, float time)
        {
            yield return new WaitForSeconds(time);
            Engine.Send(this, method);
        }
    }

    public class WaitForSeconds
    {
        public float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class SerializeField : Attribute { }

    public class Transform : Component
    {
        public Vector3 localPosition, localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;
        internal List<Transform> children = new();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        Vector3 ToWorld(Vector3 p)
        {
            var v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent == null ? v : parent.ToWorld(v);
        }

        Vector3 ToLocal(Vector3 p)
        {
            var v = Quaternion.Inverse(localRotation) * ((parent == null ? p : parent.ToLocal(p)) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.ToWorld(localPosition);
            set => localPosition = parent == null ? value : parent.ToLocal(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 up => rotation * Vector3.up;
        public void Rotate(float x, float y, float z) => localRotation *= Quaternion.Euler(x, y, z);

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
        }
    }

    // The host's side of the stand-in: it builds scenes, runs frames and feeds input through this.
    public static class Engine
    {
        public static List<GameObject> objects = new();
        public static Action<int> buildScene;
        internal static HashSet<GameObject> kept = new();
        internal static List<Object> doomed = new();
        static List<(MonoBehaviour owner, IEnumerator routine, double at)> routines = new();
        static HashSet<(Collider, Collider)> touching = new();
        static double now;
        static int frame;

        public static void Reset()
        {
            objects.ToList().ForEach(Kill);
            kept.Clear();
            doomed.Clear();
            routines.Clear();
            touching.Clear();
            now = Time.time = frame = 0;
            Input.keys.Clear();
            Input.last.Clear();
            Application.quitRequested = false;
            SceneManager.toLoad = null;
        }

        public static void Load(int index)
        {
            foreach (var root in objects.Where(o => o.transform.parent == null && !kept.Contains(o)).ToList()) Kill(root);
            SceneManager.active = index;
            buildScene(index);
            foreach (var root in objects.Where(o => o.transform.parent == null).ToList()) Awake(root);
        }

        public static void Frame()
        {
            now = ++frame / 60.0;
            Time.time = (float)now;
            foreach (var script in Scripts().Where(s => !s.started))
            {
                script.started = true;
                Send(script, "Start");
            }
            Triggers();
            foreach (var script in Scripts()) Send(script, "Update");
            foreach (var r in routines.ToList())
            {
                // A routine whose object is inactive is only put off here; Unity stops coroutines
                // when their GameObject is deactivated.
                if (r.owner.destroyed) routines.Remove(r);
                else if (now >= r.at - 1e-9 && r.owner.gameObject.activeInHierarchy)
                {
                    routines.Remove(r);
                    Resume(r.owner, r.routine);
                }
            }
            Input.last = new(Input.keys);
            foreach (var o in doomed) Kill(o);
            doomed.Clear();
            if (SceneManager.toLoad is int index)
            {
                SceneManager.toLoad = null;
                Load(index);
            }
        }

        internal static void Awake(GameObject root)
        {
            foreach (var script in root.transform.GetComponentsInChildren<MonoBehaviour>().Where(s => !s.awoken))
            {
                script.awoken = true;
                Send(script, "Awake");
            }
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext()) routines.Add((owner, routine, now + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }

        internal static void Send(MonoBehaviour script, string method, params object[] args) =>
            script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(script, BindingFlags.DoNotWrapExceptions, null, args, null);

        internal static IEnumerable<GameObject> Tree(GameObject o) =>
            o.transform.children.SelectMany(c => Tree(c.gameObject)).Prepend(o);

        internal static IEnumerable<T> Live<T>() where T : Behaviour =>
            objects.ToList().SelectMany(o => o.components.OfType<T>().ToList())
                .Where(c => c.enabled && c.gameObject.activeInHierarchy);

        static IEnumerable<MonoBehaviour> Scripts() => Live<MonoBehaviour>().Where(s => s.awoken);

        static void Triggers()
        {
            var colliders = Live<Collider>().ToList();
            var meeting = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            for (int j = i + 1; j < colliders.Count; j++)
            {
                Collider a = colliders[i], b = colliders[j];
                // Here a trigger fires only when the other collider has a Rigidbody, and
                // OnTriggerExit is never sent. Unity also fires when only the trigger's own object
                // has a Rigidbody, and it sends OnTriggerExit when the colliders separate.
                if (!(a.isTrigger && b.GetComponent<Rigidbody>() != null || b.isTrigger && a.GetComponent<Rigidbody>() != null) || !a.Overlaps(b)) continue;
                meeting.Add((a, b));
                bool enter = !touching.Contains((a, b));
                foreach (var (self, other) in new[] { (a, b), (b, a) })
                foreach (var script in self.gameObject.components.OfType<MonoBehaviour>().Where(s => s.enabled).ToList())
                {
                    if (enter) Send(script, "OnTriggerEnter", other);
                    Send(script, "OnTriggerStay", other);
                }
            }
            touching = meeting;
        }

        static void Kill(Object o)
        {
            o.destroyed = true;
            if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                return;
            }
            var g = (GameObject)o;
            foreach (var child in g.transform.children.ToList()) Kill(child.gameObject);
            g.transform.parent?.children.Remove(g.transform);
            g.components.ForEach(k => k.destroyed = true);
            objects.Remove(g);
        }
    }
}
