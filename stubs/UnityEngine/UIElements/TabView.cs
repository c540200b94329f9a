// Stand-in for UI Toolkit's TabView and Tab (Unity 6): tabs added to the view put their header (class and name
// "unity-tab__header", with a label of the tab's text) into the header container; a pointer down on a header makes
// its tab active, the others get display None; activeTabChanged(previous, next).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class Tab : VisualElement
    {
        public static readonly string ussClassName = "unity-tab";
        public static readonly string tabHeaderUssClassName = ussClassName + "__header";

        private readonly VisualElement m_Content = new VisualElement();
        private readonly Label m_HeaderLabel = new Label();

        public Tab() : this(null)
        {
        }

        public Tab(string label)
        {
            AddToClassList(ussClassName);
            tabHeader = new VisualElement { name = tabHeaderUssClassName };
            tabHeader.AddToClassList(tabHeaderUssClassName);
            m_HeaderLabel.AddToClassList(tabHeaderUssClassName + "-label");
            tabHeader.Add(m_HeaderLabel);
            tabHeader.RegisterCallback<PointerDownEvent>(evt =>
            {
                if (evt.button == 0)
                {
                    GetFirstAncestorOfType<TabView>()?.Activate(this);
                }
            });
            m_Content.AddToClassList(ussClassName + "__content-container");
            m_Content.style.flexGrow = 1;
            hierarchy.Add(m_Content);
            this.label = label;
        }

        /// <summary>
        /// Unity's Tab also has closeable and iconImage, together with closing and closed events,
        /// which this stub lacks.
        /// </summary>
        public VisualElement tabHeader { get; }

        public string label
        {
            get => m_HeaderLabel.text;
            set => m_HeaderLabel.text = value;
        }

        public override VisualElement contentContainer => m_Content;

        public event Action<Tab> selected;

        internal void RaiseSelected() => selected?.Invoke(this);
    }

    public class TabView : VisualElement
    {
        private sealed class TabContainer : VisualElement
        {
            public TabView owner;

            internal override void OnChildAdded(VisualElement child) => owner.OnTabAdded(child as Tab);

            internal override void OnChildRemoved(VisualElement child) => owner.OnTabRemoved(child as Tab);
        }

        private readonly VisualElement m_Header = new VisualElement();
        private readonly VisualElement m_Viewport = new VisualElement();
        private readonly TabContainer m_Content = new TabContainer();
        private Tab m_Active;

        public TabView()
        {
            AddToClassList("unity-tab-view");
            m_Header.AddToClassList("unity-tab-view__header-container");
            m_Header.style.flexDirection = FlexDirection.Row;
            m_Viewport.AddToClassList("unity-tab-view__content-viewport");
            m_Viewport.style.flexGrow = 1;
            m_Content.owner = this;
            m_Content.AddToClassList("unity-tab-view__content-container");
            m_Content.style.flexGrow = 1;
            m_Viewport.hierarchy.Add(m_Content);
            hierarchy.Add(m_Header);
            hierarchy.Add(m_Viewport);
        }

        public override VisualElement contentContainer => m_Content;

        public event Action<Tab, Tab> activeTabChanged;

        private List<Tab> Tabs => m_Content.Children().OfType<Tab>().ToList();

        /// <summary>
        /// Unity's TabView also exposes selectedTabIndex and a reorderable option. This stub offers
        /// only activeTab.
        /// </summary>
        public Tab activeTab
        {
            get => m_Active;
            set => Activate(value);
        }

        internal void Activate(Tab tab)
        {
            if (tab == null || tab == m_Active || !Tabs.Contains(tab))
            {
                return;
            }
            Tab previous = m_Active;
            m_Active = tab;
            foreach (Tab t in Tabs)
            {
                t.style.display = t == tab ? DisplayStyle.Flex : DisplayStyle.None;
                t.tabHeader.EnableInClassList(Tab.tabHeaderUssClassName + "--checked", t == tab);
            }
            tab.RaiseSelected();
            activeTabChanged?.Invoke(previous, tab);
        }

        private void OnTabAdded(Tab tab)
        {
            if (tab == null)
            {
                return;
            }
            m_Header.Insert(Math.Min(Tabs.IndexOf(tab), m_Header.childCount), tab.tabHeader);
            if (m_Active == null)
            {
                Activate(tab);
            }
            else
            {
                tab.style.display = DisplayStyle.None;
            }
        }

        private void OnTabRemoved(Tab tab)
        {
            if (tab == null)
            {
                return;
            }
            tab.tabHeader.RemoveFromHierarchy();
            if (m_Active == tab)
            {
                m_Active = null;
                Tab first = Tabs.FirstOrDefault();
                if (first != null)
                {
                    Activate(first);
                }
            }
        }
    }
}
