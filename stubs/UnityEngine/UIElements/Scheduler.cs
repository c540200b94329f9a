// Stand-in for UI Toolkit's element scheduler (element.schedule): Execute, ExecuteLater, StartingIn, Every, Until,
// Pause/Resume; items run from UIHost.Tick while their element is on a panel.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct TimerState
    {
        public long start { get; set; }
        public long now { get; set; }
        public long deltaTime => now - start;
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        void ExecuteLater(long delayMs);
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
        IVisualElementScheduledItem ForDuration(long durationMs);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    internal sealed class ElementScheduler : IVisualElementScheduler
    {
        private readonly VisualElement m_Element;

        public ElementScheduler(VisualElement element)
        {
            m_Element = element;
        }

        public IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent)
        {
            var item = new ScheduledItem(m_Element, timerUpdateEvent);
            item.Resume();
            return item;
        }

        public IVisualElementScheduledItem Execute(Action updateEvent) => Execute(_ => updateEvent());
    }

    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        internal static readonly List<ScheduledItem> s_Active = new List<ScheduledItem>();
        internal static long s_Now;

        private readonly Action<TimerState> m_Action;
        private long m_Delay;
        private long m_Interval;
        private long m_Start;
        private long m_End = -1;
        private long m_LastRun;
        private Func<bool> m_Until;

        public ScheduledItem(VisualElement element, Action<TimerState> action)
        {
            this.element = element;
            m_Action = action;
        }

        public VisualElement element { get; }
        public bool isActive => s_Active.Contains(this);

        public void Resume()
        {
            m_Start = s_Now + m_Delay;
            m_LastRun = s_Now;
            if (!isActive)
            {
                s_Active.Add(this);
            }
        }

        public void Pause() => s_Active.Remove(this);

        public void ExecuteLater(long delayMs)
        {
            m_Delay = delayMs;
            Resume();
        }

        public IVisualElementScheduledItem StartingIn(long delayMs)
        {
            m_Delay = delayMs;
            m_Start = s_Now + delayMs;
            return this;
        }

        public IVisualElementScheduledItem Every(long intervalMs)
        {
            m_Interval = intervalMs;
            return this;
        }

        public IVisualElementScheduledItem Until(Func<bool> stopCondition)
        {
            m_Until = stopCondition;
            return this;
        }

        public IVisualElementScheduledItem ForDuration(long durationMs)
        {
            m_End = m_Start + durationMs;
            return this;
        }

        /// <summary>Runs the items that are due at timeMs; an item scheduled while running waits for the next tick.</summary>
        internal static void RunDue(long timeMs)
        {
            s_Now = timeMs;
            foreach (ScheduledItem item in s_Active.ToArray())
            {
                if (!item.isActive || item.element.panel == null || timeMs < item.m_Start)
                {
                    continue;
                }
                if ((item.m_Until != null && item.m_Until()) || (item.m_End >= 0 && timeMs > item.m_End))
                {
                    item.Pause();
                    continue;
                }
                var state = new TimerState { start = item.m_LastRun, now = timeMs };
                item.m_LastRun = timeMs;
                if (item.m_Interval > 0)
                {
                    item.m_Start = timeMs + item.m_Interval;
                }
                else
                {
                    item.Pause();
                }
                try
                {
                    item.m_Action(state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
