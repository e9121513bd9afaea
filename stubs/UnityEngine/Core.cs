// Stand-in for the Unity engine, written for this project (not Unity's code): objects, components,
// the MonoBehaviour life cycle, coroutines, cloning and the frame loop that a host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;
        static int _NextId = 1;
        readonly int _id = _NextId++;

        public virtual string name { get; set; }

        public int GetInstanceID() => _id;

        public static void Destroy(Object obj) => Engine.DestroyLater(obj);
        /// <summary>
        /// The delay t is ignored here. The object goes at the end of the current frame, unlike
        /// Unity, which destroys it only once t seconds have passed.
        /// </summary>
        public static void Destroy(Object obj, float t) => Engine.DestroyLater(obj);

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original);
        /// <summary>
        /// This stub searches every scene object, inactive ones included, and finds only
        /// components. Unity's FindObjectOfType skips inactive objects.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object => Engine.SceneObjects().SelectMany(g => g.GetComponents<Component>()).OfType<T>().FirstOrDefault();

        static bool IsNull(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => _id;
        public override string ToString() => name + " (" + GetType().Name + ")";
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool _awoken, _started, _onEnabled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_gameObject != null && _awoken) Engine.Refresh(this);
            }
        }

        public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy;
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal float _waitUntil;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        // Runs the coroutine up to its next yield; returns false once it has ended.
        internal bool Step()
        {
            while (_stack.Count > 0) {
                var routine = _stack.Peek();
                if (!routine.MoveNext()) {
                    _stack.Pop();
                    continue;
                }
                switch (routine.Current) {
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        _waitUntil = Time.time + wait._seconds;
                        return true;
                    case Coroutine other:
                        _waitUntil = 0;
                        _stack.Push(WaitFor(other));
                        return true;
                    case AsyncOperation operation:
                        _stack.Push(WaitFor(operation));
                        return true;
                    default:
                        return true;
                }
            }
            _done = true;
            return false;
        }

        static IEnumerator WaitFor(AsyncOperation operation)
        {
            while (!operation.isDone) {
                yield return null;
            }
        }

        static IEnumerator WaitFor(Coroutine other)
        {
            while (!other._done) {
                yield return null;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        /// <summary>
        /// Here the coroutine starts and runs to its first yield even when the behaviour's object
        /// is inactive. Unity refuses to start a coroutine on an inactive object and logs an error
        /// instead.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            _coroutines.Add(coroutine);
            if (!coroutine.Step()) _coroutines.Remove(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null) return;
            coroutine._done = true;
            _coroutines.Remove(coroutine);
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in _coroutines) coroutine._done = true;
            _coroutines.Clear();
        }

        internal void StepCoroutines()
        {
            foreach (var coroutine in _coroutines.ToArray()) {
                if (coroutine._done || coroutine._waitUntil > Time.time) continue;
                if (!coroutine.Step()) _coroutines.Remove(coroutine);
                if (!isActiveAndEnabled || _destroyed) break;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _asset;
        Transform _transform;

        public Transform transform => _transform;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !_destroyed && _activeSelf && (_transform.parent == null ? !_asset : _transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _asset = Engine.MakingAsset;
            _transform = (Transform)Engine.Attach(this, components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform), false);
            Engine.Register(this);
            foreach (var type in components) {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.Attach(this, type, true);

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault(c => c as Object);
        public Component GetComponent(Type type) => _components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
        public T[] GetComponents<T>() => _components.OfType<T>().Where(c => c as Object).ToArray();
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform._children) Collect(child.gameObject, list, includeInactive);
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.RefreshTree(this);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> _children = new List<Transform>();
        Transform _parent;
        Vector3 _localPosition = Vector3.zero;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }
        public Transform root => _parent == null ? this : _parent.root;

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var position = this.position;
            var rotation = this.rotation;
            var before = gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = parent;
            _parent?._children.Add(this);
            if (worldPositionStays) {
                this.position = position;
                this.rotation = rotation;
            }
            Engine.Reroot(gameObject);
            if (before != gameObject.activeInHierarchy) Engine.RefreshTree(gameObject);
        }

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale
        {
            get
            {
                var s = _parent == null ? Vector3.one : _parent.lossyScale;
                return new Vector3(s.x * _localScale.x, s.y * _localScale.y, s.z * _localScale.z);
            }
        }

        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Vector3 TransformPoint(Vector3 point) => localToWorldMatrix.MultiplyPoint3x4(point);

    }

    /// <summary>
    /// These fields are independent values with no layout behind them: setting offsetMin,
    /// offsetMax, anchoredPosition or sizeDelta changes none of the others. In Unity they are
    /// derived from one another and from the anchors and pivot.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        /// <summary>
        /// Only Engine.Step advances realtimeSinceStartup, by the same delta as time, so it is
        /// frame time. Unity reports wall-clock time here.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
    }

    // The engine's side: the objects of the running scene, the life cycle and the frame loop.
    public static class Engine
    {
        static readonly List<GameObject> _Roots = new List<GameObject>();
        static readonly List<Object> _PendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> _Methods = new Dictionary<(Type, string), MethodInfo>();
        static int _Loading;

        internal static bool MakingAsset;

        // Builds an object that is not in the scene (a prefab): it gets no life cycle until instantiated.
        public static GameObject CreateAsset(string name, params Type[] components)
        {
            MakingAsset = true;
            try {
                return new GameObject(name, components);
            }
            finally {
                MakingAsset = false;
            }
        }

        // While loading, components get no Awake or OnEnable; EndLoad then runs them, as Unity does once a scene is read.
        public static void BeginLoad() => _Loading++;
        public static void EndLoad()
        {
            if (--_Loading > 0) return;
            foreach (var root in _Roots.ToArray()) RefreshTree(root);
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var root in _Roots.ToArray()) {
                foreach (var go in Tree(root)) yield return go;
            }
        }

        static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform._children.ToArray()) {
                foreach (var g in Tree(child.gameObject)) yield return g;
            }
        }

        internal static void Register(GameObject go)
        {
            if (!go._asset) _Roots.Add(go);
        }

        internal static void Reroot(GameObject go)
        {
            _Roots.Remove(go);
            if (go.transform.parent == null && !go._asset) _Roots.Add(go);
            if (go.transform.parent != null) go._asset = go.transform.root.gameObject._asset;
        }

        internal static Component Attach(GameObject go, Type type, bool refresh)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = go;
            go._components.Add(component);
            if (refresh && component is Behaviour behaviour) Refresh(behaviour);
            else if (refresh) Awake(component);
            return component;
        }

        static void Call(object target, string name, params object[] args)
        {
            var type = target.GetType();
            if (!_Methods.TryGetValue((type, name), out var method)) {
                for (var t = type; t != null && method == null; t = t.BaseType) {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null,
                                         args.Select(a => a.GetType()).ToArray(), null);
                }
                _Methods[(type, name)] = method;
            }
            if (method == null) return;
            try {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
        }

        static void Awake(Component component)
        {
            if (component is Behaviour b) {
                if (b._awoken) return;
                b._awoken = true;
            }
            Call(component, "Awake");
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable up to date with its object's activation.
        internal static void Refresh(Behaviour b)
        {
            if (_Loading > 0 || b._destroyed || b._gameObject._asset) return;
            var active = b._gameObject.activeInHierarchy;
            if (active && !b._awoken) Awake(b);
            if (b._destroyed) return;
            var enabled = active && b.enabled;
            if (enabled && !b._onEnabled) {
                b._onEnabled = true;
                Call(b, "OnEnable");
            }
            else if (!enabled && b._onEnabled) {
                b._onEnabled = false;
                Call(b, "OnDisable");
                if (b is MonoBehaviour mb && !active) mb.StopAllCoroutines();
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var component in go._components.ToArray()) {
                if (component is Behaviour b) Refresh(b);
            }
            foreach (var child in go.transform._children.ToArray()) RefreshTree(child.gameObject);
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj is null || obj._destroyed || _PendingDestroy.Contains(obj)) return;
            _PendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            if (obj is GameObject go) {
                foreach (var child in go.transform._children.ToArray()) DestroyNow(child.gameObject);
                foreach (var component in go._components.ToArray()) DestroyComponent(component);
                go._destroyed = true;
                go.transform._destroyed = true;
                go.transform.parent?._children.Remove(go.transform);
                _Roots.Remove(go);
            }
            else if (obj is Component component) {
                // Destroying a Transform here destroys its whole object. Unity refuses to destroy
                // a Transform component and logs an error instead.
                if (component is Transform) DestroyNow(component.gameObject);
                else DestroyComponent(component);
            }
            else {
                obj._destroyed = true;
            }
        }

        static void DestroyComponent(Component component)
        {
            if (component._destroyed) return;
            if (component is Behaviour b) {
                if (b._onEnabled) {
                    b._onEnabled = false;
                    Call(b, "OnDisable");
                }
                if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                if (b._awoken) Call(b, "OnDestroy");
            }
            if (component is Transform) return;
            component._destroyed = true;
            component._gameObject._components.Remove(component);
        }

        // Instantiate: copies the object with its components, children and serialized field values;
        // references into the original point to the copies.
        internal static T Clone<T>(T original) where T : Object
        {
            var source = original is GameObject g ? g : (original as Component).gameObject;
            var map = new Dictionary<object, object>();
            var copy = CloneTree(source, map);
            foreach (var pair in map.ToArray()) {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
                if (pair.Key is Transform t) {
                    var tc = (Transform)pair.Value;
                    tc.localPosition = t.localPosition;
                    tc.localRotation = t.localRotation;
                    tc.localScale = t.localScale;
                    if (t is RectTransform rt) CopyFields(rt, tc, map);
                }
            }
            copy.name = source.name + "(Clone)";
            RefreshTree(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy._activeSelf = source._activeSelf;
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source._components) {
                if (component is Transform) continue;
                var c = (Component)Activator.CreateInstance(component.GetType(), true);
                c._gameObject = copy;
                copy._components.Add(c);
                map[component] = c;
            }
            foreach (var child in source.transform._children) {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Component) && type != typeof(object); type = type.BaseType) {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (field.IsInitOnly || !Serialized(field)) continue;
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        static bool Serialized(FieldInfo field) =>
            !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.DeclaringType.Namespace?.StartsWith("UnityEngine") == true || field.DeclaringType.Namespace == "TMPro");

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value) {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
            }
            var type = value.GetType();
            // A value whose type is not marked Serializable, or a class from a UnityEngine
            // namespace such as Gradient, is passed on as the same reference, so the clone shares
            // it with the original. Unity does not serialize fields of non-serializable types, so
            // its copy keeps the field's initial value, and it gives the copy its own Gradient.
            if (type.IsPrimitive || type.IsEnum || value is string || !type.IsDefined(typeof(SerializableAttribute)) || type.Namespace?.StartsWith("UnityEngine") == true) {
                return value;
            }
            var result = Activator.CreateInstance(type, true);
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                if (!field.IsInitOnly && Serialized(field)) field.SetValue(result, CopyValue(field.GetValue(value), map));
            }
            return result;
        }

        static string _PendingScene;
        public static Func<string, bool> SceneLoader;

        internal static void RequestScene(string name) => _PendingScene = name;

        // One frame: Start for new behaviours, Update, coroutines, LateUpdate, then destruction and scene changes.
        public static void Step(float delta)
        {
            Time.deltaTime = delta;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += delta;

            var behaviours = SceneObjects().SelectMany(go => go._components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours) {
                if (b.isActiveAndEnabled && !b._destroyed && !b._started) {
                    b._started = true;
                    Call(b, "Start");
                }
            }
            foreach (var b in behaviours) {
                if (b.isActiveAndEnabled && !b._destroyed && b._started) Call(b, "Update");
            }
            foreach (var b in behaviours) {
                // This step skips the coroutines of a disabled behaviour, so they pause until it
                // is enabled again. In Unity, setting enabled to false leaves a MonoBehaviour's
                // coroutines running; only deactivating its object or destroying it stops them.
                if (b.isActiveAndEnabled && !b._destroyed) b.StepCoroutines();
            }
            foreach (var b in behaviours) {
                if (b.isActiveAndEnabled && !b._destroyed && b._started) Call(b, "LateUpdate");
            }

            foreach (var obj in _PendingDestroy.ToArray()) DestroyNow(obj);
            _PendingDestroy.Clear();

            if (_PendingScene != null) {
                var scene = _PendingScene;
                _PendingScene = null;
                LoadNow(scene);
            }
        }

        // The player's window gains or loses focus: OnApplicationFocus to every active behaviour.
        public static void Focus(bool focus)
        {
            foreach (var b in SceneObjects().SelectMany(go => go._components).OfType<MonoBehaviour>().ToList()) {
                if (b.isActiveAndEnabled && !b._destroyed) Call(b, "OnApplicationFocus", focus);
            }
        }

        // Replaces the scene's objects with those the registered loader builds.
        public static bool LoadNow(string scene)
        {
            foreach (var root in _Roots.ToArray()) DestroyNow(root);
            if (SceneLoader == null || !SceneLoader(scene)) {
                Debug.LogError("Scene '" + scene + "' couldn't be loaded: it is missing.");
                return false;
            }
            return true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string name) => Engine.RequestScene(name);
    }
}
