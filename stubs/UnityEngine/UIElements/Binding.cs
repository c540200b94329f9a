// Stand-in for UI Toolkit's runtime data binding (Unity 6): dataSource and dataSourcePath inherited down the tree,
// SetBinding(id, DataBinding { dataSourcePath, bindingMode }), updated on each host tick: to-target copies the source
// member (fields and properties found by reflection, dotted paths and [index]) into the element property; two-way
// and to-source also write the element's value back when it changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Unity.Properties;

namespace Unity.Properties
{
    public struct PropertyPath : IEquatable<PropertyPath>
    {
        private readonly string m_Path;

        public PropertyPath(string path)
        {
            m_Path = path ?? string.Empty;
        }

        public bool IsEmpty => string.IsNullOrEmpty(m_Path);

        /// <summary>The parts of the path: member names, and "[n]" for list indices.</summary>
        internal IEnumerable<string> Parts()
        {
            foreach (string dotted in (m_Path ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int bracket = dotted.IndexOf('[');
                string name = bracket < 0 ? dotted : dotted.Substring(0, bracket);
                if (name.Length > 0)
                {
                    yield return name;
                }
                while (bracket >= 0)
                {
                    int close = dotted.IndexOf(']', bracket);
                    yield return dotted.Substring(bracket, close - bracket + 1);
                    bracket = dotted.IndexOf('[', close);
                }
            }
        }

        public static PropertyPath Combine(PropertyPath a, PropertyPath b) =>
            a.IsEmpty ? b : b.IsEmpty ? a : new PropertyPath(a.m_Path + "." + b.m_Path);

        public bool Equals(PropertyPath other) => (m_Path ?? "") == (other.m_Path ?? "");
        public override bool Equals(object obj) => obj is PropertyPath p && Equals(p);
        public override int GetHashCode() => (m_Path ?? "").GetHashCode();
        public override string ToString() => m_Path ?? string.Empty;
    }
}

namespace UnityEngine.UIElements
{
    public enum BindingMode
    {
        TwoWay,
        ToSource,
        ToTarget,
        ToTargetOnce
    }

    public readonly struct BindingId : IEquatable<BindingId>
    {
        private readonly string m_Path;

        public BindingId(string path)
        {
            m_Path = path ?? string.Empty;
        }

        public BindingId(PropertyPath path) : this(path.ToString())
        {
        }

        public static implicit operator BindingId(string name) => new BindingId(name);
        public static implicit operator BindingId(PropertyPath path) => new BindingId(path);
        public static implicit operator string(BindingId id) => id.m_Path;

        public bool Equals(BindingId other) => (m_Path ?? "") == (other.m_Path ?? "");
        public override bool Equals(object obj) => obj is BindingId b && Equals(b);
        public override int GetHashCode() => (m_Path ?? "").GetHashCode();
        public override string ToString() => m_Path ?? string.Empty;
    }

    public abstract class Binding
    {
        internal bool m_Dirty = true;

        public void MarkDirty() => m_Dirty = true;
    }

    /// <summary>
    /// DataBinding has no converter groups here (sourceToUiConverters and uiToSourceConverters in
    /// Unity). Every value goes through BindingUtil.TryConvert instead, which handles same-type
    /// values, strings, enums, implicit operators and IConvertible.
    /// </summary>
    public class DataBinding : Binding
    {
        public object dataSource { get; set; }
        public PropertyPath dataSourcePath { get; set; }
        public BindingMode bindingMode { get; set; }
    }

    public partial class VisualElement
    {
        private Dictionary<BindingId, Binding> m_Bindings;
        private bool m_UpdatingBindings;

        public object dataSource { get; set; }
        public PropertyPath dataSourcePath { get; set; }

        public void SetBinding(BindingId bindingId, Binding binding)
        {
            (m_Bindings = m_Bindings ?? new Dictionary<BindingId, Binding>())[bindingId] = binding;
            binding.MarkDirty();
        }

        public void ClearBindings() => m_Bindings?.Clear();

        internal bool HasBindings => m_Bindings != null && m_Bindings.Count > 0;

        /// <summary>The data source this element's bindings read (own or inherited) and the path to it from there.</summary>
        private object ResolveDataSource(out PropertyPath path)
        {
            path = default;
            for (VisualElement e = this; e != null; e = e.hierarchy.parent)
            {
                path = PropertyPath.Combine(e.dataSourcePath, path);
                if (e.dataSource != null)
                {
                    return e.dataSource;
                }
            }
            return null;
        }

        /// <summary>One binding update: the element property from the source (to-target modes).</summary>
        internal void UpdateBindings()
        {
            if (m_Bindings == null || m_Bindings.Count == 0)
            {
                return;
            }
            object inherited = ResolveDataSource(out PropertyPath inheritedPath);
            m_UpdatingBindings = true;
            try
            {
                foreach (KeyValuePair<BindingId, Binding> pair in m_Bindings.ToList())
                {
                    if (!(pair.Value is DataBinding db) || db.bindingMode == BindingMode.ToSource
                        || (db.bindingMode == BindingMode.ToTargetOnce && !db.m_Dirty))
                    {
                        continue;
                    }
                    object source = db.dataSource ?? inherited;
                    PropertyPath path = db.dataSource != null ? db.dataSourcePath : PropertyPath.Combine(inheritedPath, db.dataSourcePath);
                    if (source != null && BindingUtil.TryGet(source, path, out object value))
                    {
                        BindingUtil.TrySetOnElement(this, pair.Key.ToString(), value);
                        db.m_Dirty = false;
                    }
                }
            }
            finally
            {
                m_UpdatingBindings = false;
            }
        }

        /// <summary>Called when a bindable property of this element changes: two-way and to-source bindings write it back.</summary>
        internal void NotifyBindingTargetChanged()
        {
            if (m_Bindings == null || m_UpdatingBindings)
            {
                return;
            }
            object inherited = ResolveDataSource(out PropertyPath inheritedPath);
            foreach (KeyValuePair<BindingId, Binding> pair in m_Bindings.ToList())
            {
                if (pair.Value is DataBinding db && (db.bindingMode == BindingMode.TwoWay || db.bindingMode == BindingMode.ToSource))
                {
                    object source = db.dataSource ?? inherited;
                    PropertyPath path = db.dataSource != null ? db.dataSourcePath : PropertyPath.Combine(inheritedPath, db.dataSourcePath);
                    if (source != null && BindingUtil.TryGet(this, new PropertyPath(pair.Key.ToString()), out object value))
                    {
                        BindingUtil.TrySet(source, path, value);
                    }
                }
            }
        }
    }

    /// <summary>Reads and writes members along a property path, converting values as the binding needs.</summary>
    internal static class BindingUtil
    {
        /// <summary>
        /// NonPublic is included, so any field or property of a source or element can be bound by
        /// name. Unity resolves paths through Unity.Properties property bags. These expose public
        /// fields, fields marked [SerializeField] and members marked [CreateProperty].
        /// </summary>
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static MemberInfo FindMember(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                MemberInfo m = (MemberInfo)t.GetProperty(name, Flags | BindingFlags.DeclaredOnly) ?? t.GetField(name, Flags | BindingFlags.DeclaredOnly);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        private static bool TryStep(object current, string part, out object next)
        {
            next = null;
            if (current == null)
            {
                return false;
            }
            if (part.StartsWith("["))
            {
                int index = int.Parse(part.Trim('[', ']'), CultureInfo.InvariantCulture);
                // Only integer list indices are looked up in this stub. Unity.Properties paths can
                // also address dictionary keys, which this stub does not read or write.
                if (current is IList list && index >= 0 && index < list.Count)
                {
                    next = list[index];
                    return true;
                }
                return false;
            }
            switch (FindMember(current.GetType(), part))
            {
                case PropertyInfo p when p.GetIndexParameters().Length == 0:
                    next = p.GetValue(current);
                    return true;
                case FieldInfo f:
                    next = f.GetValue(current);
                    return true;
            }
            return false;
        }

        public static bool TryGet(object root, PropertyPath path, out object value)
        {
            value = root;
            foreach (string part in path.Parts())
            {
                if (!TryStep(value, part, out value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Writes value at path under root (the last member must be a field or settable property of a class).</summary>
        public static bool TrySet(object root, PropertyPath path, object value)
        {
            List<string> parts = path.Parts().ToList();
            if (parts.Count == 0)
            {
                return false;
            }
            object owner = root;
            for (int i = 0; i < parts.Count - 1; i++)
            {
                if (!TryStep(owner, parts[i], out owner))
                {
                    return false;
                }
            }
            string last = parts[parts.Count - 1];
            if (last.StartsWith("["))
            {
                int index = int.Parse(last.Trim('[', ']'), CultureInfo.InvariantCulture);
                if (owner is IList list && index >= 0 && index < list.Count)
                {
                    Type itemType = list.GetType().IsGenericType ? list.GetType().GetGenericArguments()[0] : typeof(object);
                    if (TryConvert(value, itemType, out object converted))
                    {
                        list[index] = converted;
                        return true;
                    }
                }
                return false;
            }
            switch (owner == null ? null : FindMember(owner.GetType(), last))
            {
                case PropertyInfo p when p.CanWrite && TryConvert(value, p.PropertyType, out object pv):
                    p.SetValue(owner, pv);
                    return true;
                case FieldInfo f when !f.IsInitOnly && TryConvert(value, f.FieldType, out object fv):
                    f.SetValue(owner, fv);
                    return true;
            }
            return false;
        }

        /// <summary>Sets an element property from a bound value ("value" on a field goes through SetValueWithoutNotify).</summary>
        public static void TrySetOnElement(VisualElement element, string property, object value)
        {
            if (property == "value")
            {
                Type iface = element.GetType().GetInterfaces()
                    .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(INotifyValueChanged<>));
                if (iface != null)
                {
                    Type t = iface.GetGenericArguments()[0];
                    object current = iface.GetProperty("value").GetValue(element);
                    if (TryConvert(value, t, out object converted) && !Equals(current, converted))
                    {
                        iface.GetMethod("SetValueWithoutNotify").Invoke(element, new[] { converted });
                    }
                    return;
                }
            }
            if (TryGet(element, new PropertyPath(property), out object old) && Equals(old, value))
            {
                return;
            }
            TrySet(element, new PropertyPath(property), value);
        }

        public static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null)
            {
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }
            if (type.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            if (type == typeof(string))
            {
                result = value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
                return true;
            }
            try
            {
                if (type.IsEnum)
                {
                    result = value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, value);
                    return true;
                }
                MethodInfo implicitOp = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
                if (implicitOp != null)
                {
                    result = implicitOp.Invoke(null, new[] { value });
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
