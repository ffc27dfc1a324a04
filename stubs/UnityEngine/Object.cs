// Stand-in for the Unity engine (UnityEngine): objects, components, the scene and the frame loop.
// Only the members the app's scripts call, plus Engine: the host's side (clear the scene, run frames).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    public class Object {
        string object_name;
        internal bool destroyed;

        public virtual string name { get { return object_name; } set { object_name = value; } }
        /// <summary>
        /// Gives the bare name, where Unity's Object.ToString adds the type in parentheses after
        /// it.
        /// </summary>
        public override string ToString() { return name; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }

        static bool dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return dead(a) || dead(b) ? dead(a) && dead(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        /// <summary>Clones a GameObject with its children and components; fields that point into the
        /// original hierarchy point into the clone.</summary>
        public static T Instantiate<T>(T original) where T : Object {
            var map = new Dictionary<Object, Object>();
            // Only a GameObject can be cloned here: a component passed in fails this cast, whereas
            // Unity clones that component's whole GameObject and returns the matching component of
            // the clone.
            var clone = ((GameObject)(Object)original).copy(map);
            foreach (var component in map.Values.OfType<Component>()) {
                for (var type = component.GetType(); type != null; type = type.BaseType) {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (field.GetValue(component) is Object value && map.TryGetValue(value, out var mapped)) field.SetValue(component, mapped);
                    }
                }
            }
            clone.transform.parent_transform = null;
            clone.name = original.name + "(Clone)";
            if (clone.activeSelf) clone.activate(true);
            return (T)(Object)clone;
        }

        public static void Destroy(Object obj) { Engine.destroy_queue.Add(obj); }

        internal Object copy_fields() { return (Object)MemberwiseClone(); }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf { get; private set; } = true;
        public GameObject gameObject { get { return this; } }
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public GameObject(string name) {
            this.name = name;
            // Every new object gets a RectTransform, while Unity gives a GameObject made this way
            // a plain Transform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        /// <summary>Like Unity, a component without a parameterless constructor is made without one.</summary>
        public T AddComponent<T>() where T : Component {
            var component = (T)(typeof(T).GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(typeof(T)) : RuntimeHelpers.GetUninitializedObject(typeof(T)));
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy) (component as Behaviour)?.activate(true);
            return component;
        }

        public void SetActive(bool value) {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) activate(!was);
        }

        /// <summary>Calls the method, public or not, on each component that has it.</summary>
        public void SendMessage(string method) {
            bool received = false;
            foreach (var component in components.ToArray()) received |= component.call(method);
            if (!received) Debug.LogError("SendMessage " + method + " has no receiver!");
        }

        internal void activate(bool on) {
            foreach (var component in components.ToArray()) (component as Behaviour)?.activate(on);
            foreach (var child in transform.children.ToArray()) {
                if (child.gameObject.activeSelf) child.gameObject.activate(on);
            }
        }

        internal GameObject copy(Dictionary<Object, Object> map) {
            var clone = (GameObject)MemberwiseClone();
            map[this] = clone;
            clone.components = components.Select(component => {
                var copied = (Component)component.copy_fields();
                if (copied is Behaviour behaviour) behaviour.awoken = behaviour.started = false;
                map[component] = copied;
                return copied;
            }).ToList();
            clone.transform = (Transform)map[transform];
            clone.transform.children = new List<Transform>();
            foreach (var child in transform.children) {
                var child_clone = child.gameObject.copy(map);
                child_clone.transform.parent_transform = clone.transform;
                clone.transform.children.Add(child_clone.transform);
            }
            Engine.objects.Add(clone);
            return clone;
        }
    }

    public class Component : Object {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal bool call(string method) {
            var key = (GetType(), method);
            if (!methods.TryGetValue(key, out var info)) {
                for (var type = GetType(); type != null && info == null; type = type.BaseType) {
                    info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = info;
            }
            try {
                info?.Invoke(this, null);
            }
            catch (TargetInvocationException ex) {
                Debug.LogError(ex.InnerException);
            }
            return info != null;
        }
    }

    public class Behaviour : Component {
        bool disabled;   // so that a component made without a constructor is enabled
        internal bool awoken, started;
        /// <summary>
        /// Setting this only flips the flag and sends no OnEnable or OnDisable, unlike Unity, which
        /// sends them when enabled changes on an active object.
        /// </summary>
        public bool enabled { get { return !disabled; } set { disabled = !value; } }

        /// <summary>Awake once, then OnEnable each time it becomes active; OnDisable and its coroutines
        /// stopped when it goes inactive.</summary>
        internal void activate(bool on) {
            if (on) {
                if (!awoken) { awoken = true; call("Awake"); }
                if (enabled) call("OnEnable");
            }
            else {
                if (enabled && awoken) call("OnDisable");
                Engine.coroutines.RemoveAll(c => c.owner == this);
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        public Coroutine StartCoroutine(IEnumerator routine) {
            var coroutine = new Coroutine { owner = this };
            coroutine.stack.Push(routine);
            // Nothing checks that the object is active, so the routine runs to its first yield
            // anyway; Unity refuses to start a coroutine on an inactive GameObject.
            if (coroutine.step()) Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        public void Invoke(string method, float time) { Engine.invokes.Add((this, method, Time.time + time)); }
    }

    public class Coroutine {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int frame;
        float wake;

        internal bool on_request { get { return wait is WWW www && !www.isDone; } }
        internal bool ready { get { return Engine.frame > frame && (wait is WWW www ? www.isDone : Time.time >= wake - 0.0001f); } }

        /// <summary>Runs to the next yield; false when the routine is over.</summary>
        internal bool step() {
            while (stack.Count > 0) {
                var top = stack.Peek();
                try {
                    if (!top.MoveNext()) { stack.Pop(); continue; }
                }
                catch (Exception ex) {
                    Debug.LogError(ex);
                    return false;
                }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                // Any yielded value other than a WWW or a WaitForSeconds, a Coroutine included,
                // only waits one frame, whereas Unity waits for a yielded Coroutine to finish.
                wait = top.Current;
                frame = Engine.frame;
                wake = Time.time + (wait is WaitForSeconds seconds ? seconds.seconds : 0);
                return true;
            }
            return false;
        }
    }

    public class WaitForSeconds {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component, IEnumerable {
        internal Transform parent_transform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 localPosition;

        public Transform parent { get { return parent_transform; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        /// <summary>
        /// Local position and scale stay as they are, while Unity's one-argument SetParent changes
        /// them to keep the world position.
        /// </summary>
        public void SetParent(Transform parent) {
            bool was = gameObject.activeInHierarchy;
            parent_transform?.children.Remove(this);
            parent_transform = parent;
            parent?.children.Add(this);
            if (was != gameObject.activeInHierarchy) gameObject.activate(!was);
        }
    }

    public class RectTransform : Transform {
        public Vector2 sizeDelta;
        public Vector2 offsetMax;
        public Rect rect { get { return new Rect(0, 0, sizeDelta.x, sizeDelta.y); } }
    }

    /// <summary>The host's side of the engine: clears the scene and runs frames.</summary>
    public static class Engine {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static List<Object> destroy_queue = new List<Object>();
        internal static int frame;
        public static float frame_time = 0.02f;

        /// <summary>The live objects: a destroyed one leaves the list at the end of its frame.</summary>
        public static IEnumerable<GameObject> scene { get { return objects; } }

        public static void Reset() {
            foreach (var o in objects) o.destroyed = true;
            objects.Clear(); coroutines.Clear(); invokes.Clear(); destroy_queue.Clear();
            frame = 0;
            Time.time = 0;
        }

        public static void RunFrames(int count) {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void RunSeconds(float seconds) {
            float end = Time.time + seconds;
            while (Time.time < end - 0.0001f) Frame();
        }

        static IEnumerable<Behaviour> live() {
            return objects.ToArray().SelectMany(o => o.components.ToArray()).OfType<Behaviour>().Where(b => b.enabled && b.gameObject.activeInHierarchy);
        }

        /// <summary>Game time runs as fast as it can, but in real time while a coroutine waits on a request.</summary>
        static void Frame() {
            if (coroutines.Any(c => c.on_request)) System.Threading.Thread.Sleep((int)(frame_time * 1000));
            frame++;
            Time.deltaTime = frame_time;
            Time.time += frame_time;
            foreach (var behaviour in live().Where(b => !b.started)) {
                behaviour.started = true;
                behaviour.call("Start");
            }
            foreach (var behaviour in live()) behaviour.call("Update");
            foreach (var coroutine in coroutines.ToArray()) {
                if (coroutines.Contains(coroutine) && coroutine.ready && !coroutine.step()) coroutines.Remove(coroutine);
            }
            foreach (var invoke in invokes.Where(i => Time.time >= i.time - 0.0001f).ToArray()) {
                invokes.Remove(invoke);
                if (invoke.owner != null) invoke.owner.call(invoke.method);
            }
            var queue = destroy_queue.ToArray();
            destroy_queue.Clear();
            foreach (var obj in queue) {
                if (obj is GameObject go) destroy(go);
                else if (obj is Component component && component != null) {
                    if (component.gameObject.activeInHierarchy) (component as Behaviour)?.activate(false);
                    component.gameObject.components.Remove(component);
                    component.destroyed = true;
                }
            }
        }

        /// <summary>
        /// Neither this nor the component branch in Frame sends OnDestroy, which Unity calls on
        /// destroyed behaviours that were awake.
        /// </summary>
        static void destroy(GameObject go) {
            if (go == null) return;
            if (go.activeInHierarchy) go.activate(false);
            var doomed = objects.Where(o => is_below(o, go)).ToArray();
            go.transform.parent_transform?.children.Remove(go.transform);
            foreach (var o in doomed) {
                o.destroyed = true;
                foreach (var component in o.components) component.destroyed = true;
                objects.Remove(o);
            }
        }

        static bool is_below(GameObject o, GameObject root) {
            for (var t = o.transform; t != null; t = t.parent_transform) if (ReferenceEquals(t.gameObject, root)) return true;
            return false;
        }
    }
}
