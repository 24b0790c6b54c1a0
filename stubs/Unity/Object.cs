// Stands in for the Unity engine: the object model (Object, GameObject, Component, Transform, Behaviour, MonoBehaviour, ScriptableObject) and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        internal bool dead;
        string objName = "";
        public string name { get => this is Component c ? c.gameObject.name : objName; set { if (this is Component c) c.gameObject.name = value; else objName = value; } }
        public int GetInstanceID() => id;
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.dead;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && dead;
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj, float t = 0f) { if (obj) PlayerLoop.destroyQueue.Add((obj, Time.time + t)); }
        // One scene that is never unloaded: nothing to keep.
        public static void DontDestroyOnLoad(Object target) { }
        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.dead = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Copy(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Copy(original, parent, false, true, position, rotation);

        static Object Copy(Object original, Transform parent, bool worldStays, bool place = false, Vector3 pos = default, Quaternion rot = default)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>();
            if (!(original is GameObject) && !(original is Component))
            {
                var t = original.GetType(); var copyCtor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { t }, null);
                var o = copyCtor != null ? (Object)copyCtor.Invoke(new object[] { original }) : (Object)Serializer.CloneFields(original, Activator.CreateInstance(t, true), map);
                o.name = original.name + "(Clone)";
                return o;
            }
            var src = original as GameObject ?? ((Component)original).gameObject;
            var copy = src.CloneTree(map);
            copy.name = src.name + "(Clone)";
            foreach (var pair in map) if (pair.Value is Component c && !(c is Transform)) Serializer.CloneFields(pair.Key, c, map);
            var tr = copy.transform;
            if (place) { tr.SetParent(parent, false); tr.position = pos; tr.rotation = rot; }
            else if (parent != null)
            {
                tr.SetParent(parent, false);
                if (worldStays) { tr.position = src.transform.position; tr.rotation = src.transform.rotation; }
            }
            copy.Register();
            return (Object)map[original];
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true, isAsset;
        public Transform transform { get; private set; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public GameObject(string name, params Type[] types) : this(name, false)
        {
            Register();
            foreach (var t in types) AddComponent(t);
        }
        internal GameObject(string name, bool asset) { this.name = name; isAsset = asset; transform = (Transform)AddRaw(typeof(Transform)); }
        internal void Register() { if (isAsset) return; Add(this); PlayerLoop.Refresh(this); }
        static void Add(GameObject g) { PlayerLoop.objects.Add(g); foreach (Transform c in g.transform) Add(c.gameObject); }

        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => !isAsset && !dead && selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) { if (selfActive == value) return; selfActive = value; PlayerLoop.Refresh(this); }

        internal Component AddRaw(Type type)
        {
            if (type == typeof(RectTransform) && transform != null && !(transform is RectTransform)) { ReplaceTransform(); return transform; }
            // Any UIBehaviour, EventSystem included, switches the object to a RectTransform here;
            // in Unity only components that require one, such as Canvas or a Graphic, cause that.
            if ((typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) || type == typeof(Canvas)) && !(transform is RectTransform)) ReplaceTransform();
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            Serializer.FillDefaults(c);
            components.Add(c);
            if (c is MonoBehaviour mb) PlayerLoop.behaviours.Add(mb);
            return c;
        }
        void ReplaceTransform()
        {
            var old = transform; var rt = new RectTransform { go = this };
            old.HandOver(rt); components[components.IndexOf(old)] = rt; transform = rt; old.dead = true;
        }
        public Component AddComponent(Type type) { var c = AddRaw(type); PlayerLoop.Refresh(this); return c; }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        internal void RemoveComponent(Component c)
        {
            if (c.dead) return;
            if (c is MonoBehaviour mb) PlayerLoop.Kill(mb);
            c.dead = true; components.Remove(c);
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy && !g.isAsset) return;
                list.AddRange(g.components.OfType<T>());
                foreach (Transform c in g.transform) Walk(c.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent) if (t.gameObject.activeInHierarchy || isAsset) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var g in PlayerLoop.objects)
            {
                if (!g.activeInHierarchy || g.name != parts[0] || (name.StartsWith("/") && g.transform.parent != null)) continue;
                if (parts.Length == 1) return g;
                var t = g.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        internal GameObject CloneTree(Dictionary<object, object> map)
        {
            var copy = new GameObject(name, true) { selfActive = selfActive, tag = tag, layer = layer };
            map[this] = copy;
            foreach (var c in components)
            {
                if (c is Transform t) { if (t is RectTransform) copy.ReplaceTransform(); copy.transform.CopyFrom(t); map[c] = copy.transform; }
                else { var cc = copy.AddRaw(c.GetType()); map[c] = cc; if (c is Behaviour b) ((Behaviour)cc).isEnabled = b.isEnabled; }
            }
            foreach (Transform child in transform) child.gameObject.CloneTree(map).transform.SetParent(copy.transform, false);
            copy.isAsset = false;
            return copy;
        }

        internal void DestroyTree()
        {
            if (dead) return;
            foreach (var c in components.ToList()) if (c is MonoBehaviour mb) PlayerLoop.Kill(mb);
            foreach (Transform c in transform.Cast<Transform>().ToList()) c.gameObject.DestroyTree();
            foreach (var c in components) c.dead = true;
            transform.SetParent(null, false);
            PlayerLoop.objects.Remove(this);
            dead = true;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentT;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        internal void CopyFrom(Transform t) { localPosition = t.localPosition; localRotation = t.localRotation; localScale = t.localScale; if (t is RectTransform a && this is RectTransform b) b.CopyRect(a); }
        internal void HandOver(Transform to)
        {
            to.CopyFrom(this); to.parentT = parentT; to.children.AddRange(children);
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = to;
            foreach (var c in children) c.parentT = to;
            children.Clear();
        }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale; var rot = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            if (go != null && !go.isAsset) PlayerLoop.Refresh(go);
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        /// <summary>
        /// A root object always reports index 0 here, and SetSiblingIndex leaves it unmoved,
        /// whereas Unity orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);
        public void SetSiblingIndex(int index) { if (parentT == null) return; var l = parentT.children; l.Remove(this); l.Insert(Mathf.Clamp(index, 0, l.Count), this); }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/')) { t = t.children.FirstOrDefault(c => c.name == part); if (t == null) return null; }
            return t;
        }

        /// <summary>
        /// Scales multiply per axis and ignore rotation, so under a rotated, non-uniformly scaled
        /// parent the result can differ from Unity's lossyScale, which comes from the world matrix.
        /// </summary>
        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 position { get => parentT == null ? localPosition : parentT.TransformPoint(localPosition); set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
        public Quaternion rotation { get => parentT == null ? localRotation : parentT.rotation * localRotation; set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentT == null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void Translate(Vector3 translation) => position += TransformDirection(translation);
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        public bool enabled { get => isEnabled; set { if (isEnabled == value) return; isEnabled = value; if (this is MonoBehaviour && !go.isAsset) PlayerLoop.Refresh(go); } }
        public bool isActiveAndEnabled => isEnabled && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.Start(this, routine);
        public void StopAllCoroutines() { foreach (var c in PlayerLoop.routines) if (c.owner == this) c.done = true; }
    }

    public class ScriptableObject : Object
    {
        internal static ScriptableObject Create(Type type, Action<ScriptableObject> init)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillDefaults(o); init?.Invoke(o);
            PlayerLoop.Send(o, "Awake"); PlayerLoop.Send(o, "OnEnable");
            return o;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SerializeField : Attribute { }
    // Inspector hints: no inspector here.
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}
