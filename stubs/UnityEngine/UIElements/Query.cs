// Stand-in for UI Toolkit's UQuery: Q/Query by type, name and USS classes over an element and its descendants
// (depth first, the element itself included), with UQueryBuilder's ToList/First/Last/ForEach/Where.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Each Name, Class or Where call returns a new builder with one more filter. Every terminal
    /// call (ToList, First, Last, ForEach) walks the whole tree again from the root and collects
    /// the elements of type T that pass the name, every class and every predicate.
    /// </summary>
    public struct UQueryBuilder<T> where T : VisualElement
    {
        private readonly VisualElement m_Root;
        private readonly string m_Name;
        private readonly string[] m_Classes;
        private readonly Func<T, bool> m_Where;

        public UQueryBuilder(VisualElement visualElement) : this(visualElement, null, null, null)
        {
        }

        internal UQueryBuilder(VisualElement root, string name, string[] classes, Func<T, bool> where)
        {
            m_Root = root;
            m_Name = name;
            m_Classes = classes;
            m_Where = where;
        }

        public UQueryBuilder<T> Name(string name) => new UQueryBuilder<T>(m_Root, name, m_Classes, m_Where);

        public UQueryBuilder<T> Class(string classname) =>
            new UQueryBuilder<T>(m_Root, m_Name, (m_Classes ?? new string[0]).Concat(new[] { classname }).ToArray(), m_Where);

        public UQueryBuilder<T> Where(Func<T, bool> selectorPredicate)
        {
            Func<T, bool> previous = m_Where;
            return new UQueryBuilder<T>(m_Root, m_Name, m_Classes, previous == null ? selectorPredicate : e => previous(e) && selectorPredicate(e));
        }

        private IEnumerable<T> Matches()
        {
            var result = new List<T>();
            if (m_Root != null)
            {
                Walk(m_Root, result);
            }
            return result;
        }

        private void Walk(VisualElement e, List<T> result)
        {
            if (e is T t && (m_Name == null || e.name == m_Name)
                && (m_Classes == null || m_Classes.All(c => c == null || e.ClassListContains(c)))
                && (m_Where == null || m_Where(t)))
            {
                result.Add(t);
            }
            for (int i = 0; i < e.hierarchy.childCount; i++)
            {
                Walk(e.hierarchy[i], result);
            }
        }

        public List<T> ToList() => Matches().ToList();

        public void ToList(List<T> results) => results.AddRange(Matches());

        public T First() => Matches().FirstOrDefault();

        public T Last() => Matches().LastOrDefault();

        public void ForEach(Action<T> funcCall)
        {
            foreach (T e in Matches())
            {
                funcCall(e);
            }
        }

        public List<T2> ForEach<T2>(Func<T, T2> funcCall) => Matches().Select(funcCall).ToList();

        /// <summary>
        /// Returns the same builder in this stub; Unity's Build returns a UQueryState&lt;T&gt;.
        /// </summary>
        public UQueryBuilder<T> Build() => this;
    }

    public static class UQueryExtensions
    {
        private static string[] Classes(string className) => className == null ? null : new[] { className };

        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement =>
            new UQueryBuilder<T>(e, name, Classes(className), null).First();

        public static T Q<T>(this VisualElement e, string name, params string[] classes) where T : VisualElement =>
            new UQueryBuilder<T>(e, name, classes, null).First();

        public static VisualElement Q(this VisualElement e, string name = null, string className = null) =>
            new UQueryBuilder<VisualElement>(e, name, Classes(className), null).First();

        public static VisualElement Q(this VisualElement e, string name, params string[] classes) =>
            new UQueryBuilder<VisualElement>(e, name, classes, null).First();

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement =>
            new UQueryBuilder<T>(e, name, Classes(className), null);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name, params string[] classes) where T : VisualElement =>
            new UQueryBuilder<T>(e, name, classes, null);

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null) =>
            new UQueryBuilder<VisualElement>(e, name, Classes(className), null);

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name, params string[] classes) =>
            new UQueryBuilder<VisualElement>(e, name, classes, null);
    }
}
