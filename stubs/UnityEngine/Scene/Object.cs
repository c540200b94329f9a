// Stand-in for UnityEngine.Object: names, instance ids, Unity's "destroyed equals null", Instantiate/Destroy and the Find calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId;
        private readonly int m_InstanceID = --nextInstanceId;
        internal string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get => this is Component c && !ReferenceEquals(c.m_GameObject, null) ? c.m_GameObject.m_Name : m_Name;
            set
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null))
                {
                    c.m_GameObject.m_Name = value;
                }
                else
                {
                    m_Name = value;
                }
            }
        }

        private static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive || !yAlive)
            {
                return xAlive == yAlive;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => $"{name} ({GetType().FullName})";

        // ---- Instantiate ----

        public static Object Instantiate(Object original) => CloneObject(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            CloneObject(original, parent, instantiateInWorldSpace, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            CloneObject(original, null, true, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            CloneObject(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        private static Object CloneObject(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original is Component sc ? sc.gameObject : original as GameObject;
            if (source == null)
            {
                // The copy is shallow, so lists, arrays and other reference-typed fields stay
                // shared with the original. Unity's Instantiate gives the clone its own copies of
                // serialized fields.
                Object copy = (Object)original.MemberwiseClone();
                copy.m_Destroyed = false;
                copy.m_Name = original.name + "(Clone)";
                return copy;
            }

            // Copy the hierarchy first, then the component fields with references inside it remapped, then wake it up.
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneHierarchy(source, map);
            clone.m_Name = source.m_Name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            Transform t = clone.transform;
            if (position.HasValue)
            {
                t.Reparent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (worldSpace)
            {
                t.localPosition = source.transform.position;
                t.localRotation = source.transform.rotation;
                t.Reparent(parent, true);
            }
            else
            {
                t.Reparent(parent, false);
            }
            EngineHost.SyncTree(clone);
            return original is Component oc ? map[oc] : clone;
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.m_Name, source.transform is RectTransform);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.m_Tag = source.m_Tag;
            go.m_Layer = source.m_Layer;
            map[source] = go;
            Transform st = source.transform, gt = go.transform;
            map[st] = gt;
            gt.m_LocalPosition = st.m_LocalPosition;
            gt.m_LocalRotation = st.m_LocalRotation;
            gt.m_LocalScale = st.m_LocalScale;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform)
                {
                    continue;
                }
                // Every field is copied as it stands, including private fields that are not
                // serialized. Unity copies only serialized fields and leaves the others at the
                // values the constructor gives them.
                var copy = (Component)c.MemberwiseClone();
                copy.ResetEngineState(go);
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.SetParentInternal(gt);
            }
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A field is remapped only when it holds an Object directly. Objects held in
                    // lists or arrays keep pointing into the original hierarchy, while Unity also
                    // remaps serialized references inside collections.
                    if (f.GetValue(from) is Object o && map.TryGetValue(o, out Object mapped))
                    {
                        f.SetValue(to, mapped);
                    }
                }
            }
        }

        // ---- Destroy ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj))
            {
                EngineHost.QueueDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsAlive(obj))
            {
                EngineHost.DestroyNow(obj);
            }
        }

        /// <summary>
        /// Unity moves the root object into a separate DontDestroyOnLoad scene. In this stub the
        /// object stays where it is.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // One scene only: nothing is unloaded.
        }

        // ---- Find ----

        internal static IEnumerable<Object> AllLive(bool includeInactive)
        {
            foreach (GameObject go in EngineHost.objects.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                yield return go;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        public static T FindAnyObjectByType<T>() where T : Object => AllLive(false).OfType<T>().FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => AllLive(false).OfType<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// In this stub only the constructor runs. Unity also calls Awake and OnEnable on a
        /// ScriptableObject made by CreateInstance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
