// Stand-in for UnityEngine.Object: names, instance ids, Instantiate, Destroy, the destroyed-equals-null rule and the Find calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        /// <summary>
        /// Ids here count up from 1 for every object created. Unity gives objects made at run time
        /// negative instance ids.
        /// </summary>
        int _id = ++_nextId;
        string _name = "";
        internal bool destroyed;

        public HideFlags hideFlags { get; set; }

        public string name
        {
            get => this is Component c ? c.gameObject.name : _name;
            set { if (this is Component c) c.gameObject.name = value; else _name = value; }
        }

        public int GetInstanceID() => _id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object x, Object y) => IsNull(x) ? IsNull(y) : !IsNull(y) && ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Instantiate
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // MemberwiseClone is a shallow copy, so reference-typed fields such as arrays stay
                // shared between the original and the copy. Unity copies the serialized data of
                // such objects instead.
                var copy = (Object)original.MemberwiseCloneObject();
                copy._name = original._name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, pair.Value, map, from.GetType());
            // A copy is deserialized as its original was, so it hears once its fields are set.
            foreach (var copy in map.Values) (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            root.transform.SetParent(parent, false);
            // World placement here restores only position and rotation. In Unity, keeping the
            // world position also adjusts the local scale so that the world scale is kept.
            if (worldStays && !position.HasValue)
            {
                root.transform.position = source.transform.position;
                root.transform.rotation = source.transform.rotation;
            }
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }
            root.constructed = true;
            if (root.activeInHierarchy) Engine.Activate(root, true);
            return map[original];
        }

        object MemberwiseCloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy._id = ++_nextId;
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false) { tag = source.tag, layer = source.layer };
            copy.SetActiveSilently(source.activeSelf);
            map[source] = copy;
            foreach (var component in source.components)
            {
                Component target;
                if (component is Transform t)
                {
                    target = component.GetType() == typeof(Transform) ? copy.transform : copy.ReplaceTransform(component.GetType());
                    target.transform.localPosition = t.localPosition;
                    target.transform.localRotation = t.localRotation;
                    target.transform.localScale = t.localScale;
                    map[component] = target;
                    CopyFields(component, target, map, component.GetType(), typeof(Transform));
                }
                else
                {
                    target = (Component)Activator.CreateInstance(component.GetType(), true);
                    copy.Attach(target);
                    if (target is Behaviour b) b.enabledSelf = ((Behaviour)component).enabledSelf;
                    map[component] = target;
                }
            }
            foreach (Transform child in source.transform)
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.constructed = true;
            }
            return copy;
        }

        // Serialized fields are copied the way Unity's serializer copies them: public or [SerializeField]
        // fields of serializable types; the engine's own components copy all their state.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, Type type, Type stopAt = null)
        {
            for (var t = type; t != null && t != typeof(object) && t != stopAt && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool engineType = t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !engineType || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!engineType && !IsSerializable(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, engineType));
                }
            }
        }

        static bool IsSerializable(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            // Every value type counts as serializable here. Unity serializes custom structs only
            // when they carry [Serializable], and leaves other struct fields at their defaults on
            // a copy.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return !t.IsInterface && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, bool engineType, int depth = 0)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(CopyValue(array.GetValue(i), map, engineType, depth + 1), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map, engineType, depth + 1));
                    return newList;
                // An event's saved calls are copied, pointed at the copy's objects; the listeners added at run time are not.
                case Events.UnityEventBase _:
                    var newEvent = Activator.CreateInstance(value.GetType());
                    CopyFields(value, newEvent, map, value.GetType());
                    return newEvent;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || engineType || depth > 7 || !type.IsDefined(typeof(SerializableAttribute), false)) return value;
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map, type);
            return copy;
        }

        // Destroy
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) Engine.DestroyLater(obj, t);
            else Engine.DestroyAtEndOfFrame(obj);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// The allowDestroyingAssets flag is ignored here. Unity refuses to destroy an asset unless
        /// this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsNull(obj)) Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // The mark is put on the root of whatever hierarchy the target is in. Unity only
            // applies DontDestroyOnLoad to root GameObjects, or to components on them, and just
            // warns for anything else.
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // Find
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Engine.FindObjects(type, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T), false).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = Engine.FindObjects(type, false).ToArray();
            var typed = Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return (Object[])typed;
        }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
