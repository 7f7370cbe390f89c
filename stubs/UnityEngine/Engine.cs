// Stand-in for the Unity engine's player loop: scenes, prefabs, frames of 1/60 s game time, messages and coroutines.
// Engine is the small surface that the start program (host/) and the tests drive; the scripts never call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame advances game time by exactly this much here, whereas Unity's frame time
        /// follows the real time each frame takes.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public double wakeAt;
            public int frame;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> behaviours = new List<Component>();
        internal static List<Camera> cameras = new List<Camera>();
        internal static List<Collider> colliders = new List<Collider>();
        internal static List<Rigidbody> bodies = new List<Rigidbody>();
        internal static List<Object> toDestroy = new List<Object>();
        internal static List<Routine> routines = new List<Routine>();
        internal static bool makingPrefab;
        internal static bool building;
        private static bool dirty;
        internal static int frame;
        internal static double time;
        internal static AsyncOperation loading;
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly Dictionary<Type, List<FieldInfo>> fields = new Dictionary<Type, List<FieldInfo>>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static string SceneName { get; private set; }

        public static void Register(string scene, Action build)
        {
            builders[scene] = build;
        }

        // A new world, as at a new start of the program: no objects, time zero, PlayerPrefs read again from their file.
        public static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            cameras.Clear();
            colliders.Clear();
            bodies.Clear();
            toDestroy.Clear();
            routines.Clear();
            Physics.contacts.Clear();
            Physics.ignored.Clear();
            frame = 0;
            time = 0;
            loading = null;
            SceneName = null;
            // Reset reseeds Random with the same seed, so runs repeat exactly; Unity seeds its
            // generator differently on each run.
            Random.generator = new System.Random(1);
            Input.Reset();
            PlayerPrefs.Load();
            RemoteSettings.Reset();
        }

        public static void Load(string scene)
        {
            Activate(scene);
        }

        // Builds a prefab asset: it lives outside the scene, gets no messages and is only copied by Instantiate.
        public static GameObject Prefab(Func<GameObject> build)
        {
            makingPrefab = true;
            try
            {
                return build();
            }
            finally
            {
                makingPrefab = false;
            }
        }

        public static void Press(Vector3 position)
        {
            Input.mousePosition = position;
            Input.pendingDown = true;
        }

        public static void Move(Vector3 position)
        {
            Input.mousePosition = position;
        }

        public static void Lift()
        {
            Input.pendingUp = true;
        }

        // The size of the mesh behind a renderer, or of a box collider, before the transform's scale.
        public static void Size(Component c, Vector3 size)
        {
            if (c is Renderer r)
            {
                r.size = size;
            }
            else
            {
                ((Collider)c).size = size;
            }
        }

        public static TerrainData TerrainData(int resolution, int layers, Vector3 size) => new TerrainData(resolution, layers, size);

        public static void Step()
        {
            frame++;
            time += FrameTime;
            Input.NextFrame();
            foreach (Component c in behaviours.ToList())
            {
                if (c is MonoBehaviour b && b.awoken && !b.started && Live(b))
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            RemoteSettings.RaiseOnce();
            // FixedUpdate and the physics step run exactly once per frame here; Unity runs them
            // zero or more times per frame on its fixed timestep.
            Send("FixedUpdate");
            Physics.Simulate(FrameTime);
            Send("Update");
            foreach (Routine r in routines.ToList())
            {
                // A coroutine stops here only when its owner is destroyed, so one on a deactivated
                // object keeps running; Unity also stops coroutines when their object is
                // deactivated.
                if (!r.owner)
                {
                    routines.Remove(r);
                }
                else if (r.frame < frame && time >= r.wakeAt - 1e-6 && !Advance(r))
                {
                    routines.Remove(r);
                }
            }
            Send("LateUpdate");
            EndOfFrame();
        }

        private static void EndOfFrame()
        {
            while (toDestroy.Count > 0)
            {
                List<Object> batch = toDestroy.ToList();
                toDestroy.Clear();
                batch.ForEach(DestroyNow);
            }
            Compact();
            if (loading != null && loading.allowSceneActivation)
            {
                AsyncOperation op = loading;
                loading = null;
                Activate(op.scene);
                op.isDone = true;
            }
        }

        private static void Compact()
        {
            if (!dirty)
            {
                return;
            }
            dirty = false;
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(c => c.destroyed);
            cameras.RemoveAll(c => c.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
        }

        private static void Activate(string scene)
        {
            foreach (GameObject root in objects.Where(o => !o.destroyed && o.transform.parent == null && !o.dontDestroy).ToList())
            {
                DestroyNow(root);
            }
            Compact();
            int first = behaviours.Count;
            building = true;
            builders[scene]();
            building = false;
            SceneName = scene;
            foreach (Component c in behaviours.Skip(first).ToList())
            {
                WakeOne(c);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform)
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.ToList())
                {
                    DestroyNow(c);
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour && c.awoken)
                {
                    Call(c, "OnDestroy");
                }
                if (!(c is Transform))
                {
                    c.gameObject.components.Remove(c);
                }
            }
            o.destroyed = true;
            dirty = true;
        }

        internal static void Register(Component c)
        {
            if (c.gameObject.asset)
            {
                return;
            }
            if (c is MonoBehaviour)
            {
                behaviours.Add(c);
            }
            else if (c is Camera cam)
            {
                cameras.Add(cam);
            }
            else if (c is Collider col)
            {
                colliders.Add(col);
            }
            else if (c is Rigidbody rb)
            {
                bodies.Add(rb);
            }
        }

        // Awake for what has become active, at once during play; a scene being built waits until it is whole.
        internal static void Wake(GameObject go)
        {
            if (building || go.asset || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToList())
            {
                WakeOne(c);
            }
            foreach (Transform child in go.transform)
            {
                Wake(child.gameObject);
            }
        }

        private static void WakeOne(Component c)
        {
            if (!c.awoken && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                c.awoken = true;
                if (c is MonoBehaviour)
                {
                    Call(c, "Awake");
                }
            }
        }

        internal static bool Live(Component c) =>
            !c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        private static void Send(string message)
        {
            foreach (Component c in behaviours.ToList())
            {
                if (c.started && Live(c))
                {
                    Call(c, message);
                }
            }
        }

        internal static void SendTo(GameObject go, string message, object argument)
        {
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour && c.awoken && Live(c))
                {
                    Call(c, message, argument);
                }
            }
        }

        // The most derived declaration of a message, private ones in base classes included; errors are logged, as Unity does.
        private static void Call(Component c, string message, params object[] arguments)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
            {
                // A method matches only when it has as many parameters as arguments are sent, so
                // an OnCollisionEnter declared without its Collision parameter is never called
                // here, though Unity calls it.
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == arguments.Length);
                }
                methods[(type, message)] = method;
            }
            try
            {
                method?.Invoke(c, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
        }

        // Runs a coroutine to its next yield; false once it has ended.
        internal static bool Advance(Routine r)
        {
            bool more;
            try
            {
                more = r.body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                return false;
            }
            r.frame = frame;
            // WaitForSeconds is the only yield instruction read here; yielding anything else, a
            // nested coroutine included, waits one frame, while Unity waits for the nested
            // coroutine to finish.
            r.wakeAt = time + (r.body.Current is WaitForSeconds w ? w.seconds : 0f);
            return more;
        }

        // Copies a whole object tree: fields copied, references into the original tree pointing to the copies, lists copied.
        internal static T Clone<T>(T original, Transform parent, Tuple<Vector3, Quaternion> place) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool wasMaking = makingPrefab;
            makingPrefab = false;
            GameObject copy = CopyTree(source, map);
            makingPrefab = wasMaking;
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    // Every instance field is copied here, private and unmarked ones included;
                    // Unity's Instantiate copies only serialized fields and leaves the rest as a
                    // new instance sets them.
                    foreach (FieldInfo f in Fields(from.GetType()))
                    {
                        f.SetValue(pair.Value, Remap(f.GetValue(from), map));
                    }
                    (pair.Value as Renderer)?.OwnMaterials();
                    Register((Component)pair.Value);
                }
            }
            copy.transform.SetParent(parent, false);
            if (place != null)
            {
                copy.transform.position = place.Item1;
                copy.transform.rotation = place.Item2;
            }
            Wake(copy);
            return (T)map[original];
        }

        // The fields a copy takes: those of the component's class and its bases, down to Component.
        private static List<FieldInfo> Fields(Type type)
        {
            if (!fields.TryGetValue(type, out List<FieldInfo> list))
            {
                list = fields[type] = new List<FieldInfo>();
                for (Type t = type; t != typeof(Component); t = t.BaseType)
                {
                    list.AddRange(t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
                }
            }
            return list;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.active = source.active;
            copy.layer = source.layer;
            map[source] = copy;
            Transform from = source.transform;
            Transform to = copy.transform;
            if (from is RectTransform rect)
            {
                RectTransform toRect = copy.AddComponent<RectTransform>();
                toRect.rect = rect.rect;
                to = toRect;
            }
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[from] = to;
            foreach (Component c in source.components.Skip(1))
            {
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.owner = copy;
                copy.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in from.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.parentTransform = to;
                to.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o when map.TryGetValue(o, out Object mapped):
                    return mapped;
                case Array array:
                    Array newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(Remap(array.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    IList newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(Remap(item, map));
                    }
                    return newList;
                case Events.UnityEventBase e:
                    // A copied UnityEvent starts with no listeners here; Unity keeps the
                    // persistent listeners of the original.
                    return Activator.CreateInstance(e.GetType());
                default:
                    return value;
            }
        }
    }
}
