// Stand-in for UI Toolkit's events: EventBase/EventBase<T>, the event types the scripts use, callback registration
// and the dispatcher (trickle-down, at target, bubble-up; events sent while one is dispatched wait in a queue).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Events are created with GetPooled, filled in and passed to SendEvent, which hands them to
    /// EventDispatcher; the dispatcher walks the target's ancestors and calls HandleEvent on each,
    /// which runs the callbacks registered for that event type and phase, then ExecuteDefaultAction
    /// on the target.
    /// </summary>
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public enum TrickleDown
    {
        NoTrickleDown = 0,
        TrickleDown = 1
    }

    public enum PropagationPhase
    {
        None = 0,
        TrickleDown = 1,
        AtTarget = 2,
        DefaultActionAtTarget = 5,
        BubbleUp = 3,
        DefaultAction = 4
    }

    public enum MouseButton
    {
        LeftMouse = 0,
        RightMouse = 1,
        MiddleMouse = 2
    }

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
        void HandleEvent(EventBase evt);
        bool HasTrickleDownHandlers();
        bool HasBubbleUpHandlers();
    }

    public abstract class EventBase : IDisposable
    {
        private static long s_NextTypeId;

        protected static long RegisterEventType() => ++s_NextTypeId;

        public abstract long eventTypeId { get; }
        public long timestamp { get; private set; }
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool bubbles { get; protected set; }
        public bool tricklesDown { get; protected set; }
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        /// <summary>
        /// Nothing in this stub ever sets this to true, so the default-action step always runs
        /// unless the target is skipped; Unity's EventBase has PreventDefault to set it.
        /// </summary>
        public bool isDefaultPrevented { get; private set; }

        protected EventBase()
        {
            Init();
        }

        protected virtual void Init()
        {
            // Wall-clock milliseconds in this stub; Unity stamps events with the time since
            // startup.
            timestamp = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            target = null;
            currentTarget = null;
            propagationPhase = PropagationPhase.None;
            isPropagationStopped = false;
            isImmediatePropagationStopped = false;
            isDefaultPrevented = false;
            bubbles = false;
            tricklesDown = false;
        }

        public void StopPropagation() => isPropagationStopped = true;

        public void StopImmediatePropagation()
        {
            isPropagationStopped = true;
            isImmediatePropagationStopped = true;
        }

        /// <summary>
        /// Empty in this stub because events are not pooled; in Unity, Dispose returns a pooled
        /// event to its pool.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        private static readonly long s_TypeId = RegisterEventType();

        public override long eventTypeId => s_TypeId;

        /// <summary>A fresh event (the stand-in keeps no pool).</summary>
        public static T GetPooled() => new T();
    }

    public interface IPointerEvent
    {
        int pointerId { get; }
        int button { get; }
        int pressedButtons { get; }
        Vector3 position { get; }
        Vector3 localPosition { get; }
        Vector3 deltaPosition { get; }
        int clickCount { get; }
    }

    /// <summary>Pointer state common to the pointer, click and mouse events; local positions follow currentTarget.</summary>
    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent where T : PointerEventBase<T>, new()
    {
        public int pointerId { get; internal set; }
        public int button { get; internal set; }
        public int pressedButtons { get; internal set; }
        public Vector3 position { get; internal set; }
        public Vector3 deltaPosition { get; internal set; }
        public int clickCount { get; internal set; }
        public EventModifiers modifiers { get; internal set; }
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        /// <summary>
        /// Always the Control key in this stub; in Unity, actionKey is the Command key on macOS and
        /// Control elsewhere.
        /// </summary>
        public bool actionKey => ctrlKey;
        public Vector3 localPosition => VisualElement.WorldToLocalOf(currentTarget ?? target, position);

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            pointerId = 0;
            button = -1;
            pressedButtons = 0;
            position = Vector3.zero;
            deltaPosition = Vector3.zero;
            clickCount = 0;
            modifiers = EventModifiers.None;
        }

        internal static T Make(Vector2 position, int button, int pressedButtons, int clickCount, Vector2 delta, EventModifiers modifiers)
        {
            T e = GetPooled();
            e.position = position;
            e.button = button;
            e.pressedButtons = pressedButtons;
            e.clickCount = clickCount;
            e.deltaPosition = delta;
            e.modifiers = modifiers;
            return e;
        }
    }

    /// <summary>
    /// This stub has only Shift, Control and Alt; Unity's EventModifiers also has Command, Numeric,
    /// CapsLock and FunctionKey.
    /// </summary>
    [Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent>
    {
    }

    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent>
    {
    }

    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent>
    {
    }

    public sealed class ClickEvent : PointerEventBase<ClickEvent>
    {
    }

    /// <summary>The mouse events sent with the pointer events, as Unity does for the mouse.</summary>
    public abstract class MouseEventBase<T> : PointerEventBase<T> where T : MouseEventBase<T>, new()
    {
        /// <summary>
        /// Deriving from PointerEventBase makes every mouse event an IPointerEvent in this stub, so
        /// the dispatcher's pointer check also skips mouse events at disabled elements; in Unity,
        /// MouseEventBase implements IMouseEvent and not IPointerEvent.
        /// </summary>
        public Vector2 mousePosition => position;
        public Vector2 localMousePosition => localPosition;
    }

    public sealed class MouseMoveEvent : MouseEventBase<MouseMoveEvent>
    {
    }

    public sealed class MouseEnterEvent : MouseEventBase<MouseEnterEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public sealed class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = false;
        }
    }

    public sealed class WheelEvent : MouseEventBase<WheelEvent>
    {
        public Vector3 delta { get; internal set; }
    }

    public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; internal set; }
        public Rect newRect { get; internal set; }

        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect)
        {
            var e = GetPooled();
            e.oldRect = oldRect;
            e.newRect = newRect;
            return e;
        }
    }

    public sealed class AttachToPanelEvent : EventBase<AttachToPanelEvent>
    {
        public IPanel originPanel { get; internal set; }
        public IPanel destinationPanel { get; internal set; }
    }

    public sealed class DetachFromPanelEvent : EventBase<DetachFromPanelEvent>
    {
        public IPanel originPanel { get; internal set; }
        public IPanel destinationPanel { get; internal set; }
    }

    /// <summary>Focus events: FocusEvent and BlurEvent go to the element only (trickling down), FocusIn/FocusOut also bubble.</summary>
    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        public Focusable relatedTarget { get; internal set; }

        protected override void Init()
        {
            base.Init();
            tricklesDown = true;
            relatedTarget = null;
        }
    }

    public sealed class FocusEvent : FocusEventBase<FocusEvent>
    {
    }

    public sealed class BlurEvent : FocusEventBase<BlurEvent>
    {
    }

    public sealed class FocusInEvent : FocusEventBase<FocusInEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = true;
        }
    }

    public sealed class FocusOutEvent : FocusEventBase<FocusOutEvent>
    {
        protected override void Init()
        {
            base.Init();
            bubbles = true;
        }
    }

    public interface IChangeEvent
    {
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>, IChangeEvent
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }

        protected override void Init()
        {
            base.Init();
            bubbles = true;
            tricklesDown = true;
            previousValue = default;
            newValue = default;
        }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            ChangeEvent<T> e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    /// <summary>Holds an element's callbacks and receives events (the base of VisualElement).</summary>
    public abstract class CallbackEventHandler : IEventHandler
    {
        private sealed class Entry
        {
            public Type type;
            public Delegate callback;
            public TrickleDown phase;
            public Action<EventBase> invoke;
        }

        private List<Entry> m_Callbacks;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (callback == null)
            {
                throw new ArgumentException("callback parameter is null");
            }
            m_Callbacks = m_Callbacks ?? new List<Entry>();
            foreach (Entry e in m_Callbacks)
            {
                if (e.type == typeof(TEventType) && e.phase == useTrickleDown && Equals(e.callback, callback))
                {
                    return;
                }
            }
            // A new list each time, so a dispatch in progress keeps the callbacks it started with.
            m_Callbacks = new List<Entry>(m_Callbacks)
            {
                new Entry { type = typeof(TEventType), callback = callback, phase = useTrickleDown, invoke = evt => callback((TEventType)evt) }
            };
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (m_Callbacks == null)
            {
                return;
            }
            var list = new List<Entry>(m_Callbacks);
            list.RemoveAll(e => e.type == typeof(TEventType) && e.phase == useTrickleDown && Equals(e.callback, callback));
            m_Callbacks = list;
        }

        /// <summary>Sends the event through the panel this element is on; an element on no panel gets no event, as in Unity.</summary>
        public virtual void SendEvent(EventBase e)
        {
            if (this is VisualElement ve && ve.panel != null)
            {
                e.target = e.target ?? this;
                EventDispatcher.Dispatch(e);
            }
        }

        public void HandleEvent(EventBase evt)
        {
            if (evt == null)
            {
                return;
            }
            switch (evt.propagationPhase)
            {
                case PropagationPhase.TrickleDown:
                    Invoke(evt, TrickleDown.TrickleDown);
                    break;
                case PropagationPhase.BubbleUp:
                    Invoke(evt, TrickleDown.NoTrickleDown);
                    break;
                case PropagationPhase.AtTarget:
                    Invoke(evt, TrickleDown.TrickleDown);
                    if (!evt.isImmediatePropagationStopped)
                    {
                        Invoke(evt, TrickleDown.NoTrickleDown);
                    }
                    break;
                // Only ExecuteDefaultAction runs in this stub; Unity also calls
                // ExecuteDefaultActionAtTarget in the DefaultActionAtTarget phase, which nothing
                // here uses.
                case PropagationPhase.DefaultAction:
                    ExecuteDefaultAction(evt);
                    break;
            }
        }

        public bool HasTrickleDownHandlers() => m_Callbacks != null && m_Callbacks.Exists(e => e.phase == TrickleDown.TrickleDown);

        public bool HasBubbleUpHandlers() => m_Callbacks != null && m_Callbacks.Exists(e => e.phase == TrickleDown.NoTrickleDown);

        /// <summary>Built-in behaviour of a control, run after the callbacks unless the event's default was prevented.</summary>
        protected virtual void ExecuteDefaultAction(EventBase evt)
        {
        }

        private void Invoke(EventBase evt, TrickleDown phase)
        {
            List<Entry> list = m_Callbacks;
            if (list == null)
            {
                return;
            }
            Type type = evt.GetType();
            foreach (Entry e in list)
            {
                if (e.type != type || e.phase != phase)
                {
                    continue;
                }
                try
                {
                    e.invoke(evt);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
                if (evt.isImmediatePropagationStopped)
                {
                    return;
                }
            }
        }
    }

    /// <summary>Routes events along the target's ancestors; nested sends are queued until the current dispatch ends.</summary>
    internal static class EventDispatcher
    {
        private static readonly Queue<EventBase> s_Queue = new Queue<EventBase>();
        private static bool s_Dispatching;

        public static void Dispatch(EventBase evt)
        {
            s_Queue.Enqueue(evt);
            if (s_Dispatching)
            {
                return;
            }
            s_Dispatching = true;
            try
            {
                while (s_Queue.Count > 0)
                {
                    Process(s_Queue.Dequeue());
                }
            }
            finally
            {
                s_Dispatching = false;
            }
        }

        private static bool Skips(VisualElement ve, EventBase evt) =>
            !ve.enabledInHierarchy && (evt is IPointerEvent || evt is FocusEvent || evt is FocusInEvent);

        private static void Process(EventBase evt)
        {
            var target = evt.target as VisualElement;
            if (target == null)
            {
                return;
            }
            var path = new List<VisualElement>();
            for (VisualElement p = target.hierarchy.parent; p != null; p = p.hierarchy.parent)
            {
                path.Add(p);
            }
            if (evt.tricklesDown)
            {
                evt.propagationPhase = PropagationPhase.TrickleDown;
                for (int i = path.Count - 1; i >= 0 && !evt.isPropagationStopped; i--)
                {
                    if (!Skips(path[i], evt))
                    {
                        evt.currentTarget = path[i];
                        path[i].HandleEvent(evt);
                    }
                }
            }
            if (!evt.isPropagationStopped && !Skips(target, evt))
            {
                evt.propagationPhase = PropagationPhase.AtTarget;
                evt.currentTarget = target;
                target.HandleEvent(evt);
            }
            if (evt.bubbles)
            {
                evt.propagationPhase = PropagationPhase.BubbleUp;
                for (int i = 0; i < path.Count && !evt.isPropagationStopped; i++)
                {
                    if (!Skips(path[i], evt))
                    {
                        evt.currentTarget = path[i];
                        path[i].HandleEvent(evt);
                    }
                }
            }
            if (!evt.isDefaultPrevented && !Skips(target, evt))
            {
                evt.propagationPhase = PropagationPhase.DefaultAction;
                evt.currentTarget = target;
                target.HandleEvent(evt);
            }
            evt.propagationPhase = PropagationPhase.None;
            evt.currentTarget = null;
        }
    }
}
