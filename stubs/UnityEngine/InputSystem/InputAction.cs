// Stand-in for the Input System package (UnityEngine.InputSystem): actions with started/performed/canceled callbacks,
// action maps, and the host-side triggers that stand in for devices.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public sealed class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        private object m_Value;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            this.type = type;
            this.binding = binding;
        }

        public string name { get; }
        public InputActionType type { get; }
        public string binding { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (!enabled)
            {
                enabled = true;
                phase = InputActionPhase.Waiting;
                enabledActions.Add(this);
            }
        }

        public void Disable()
        {
            if (enabled)
            {
                if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
                {
                    Release();
                }
                enabled = false;
                phase = InputActionPhase.Disabled;
                enabledActions.Remove(this);
            }
        }

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value);

        internal static TValue Convert<TValue>(object value) where TValue : struct
        {
            if (value == null)
            {
                return default;
            }
            if (value is TValue v)
            {
                return v;
            }
            return (TValue)System.Convert.ChangeType(value, typeof(TValue), System.Globalization.CultureInfo.InvariantCulture);
        }

        // ---- host side: a device actuates or releases the control bound to this action ----

        /// <summary>Press (or move) with a value: started then performed, if the action is enabled. A button presses with 1f.</summary>
        public void Trigger(object value = null)
        {
            if (!enabled)
            {
                return;
            }
            m_Value = value ?? 1f;
            if (phase != InputActionPhase.Started && phase != InputActionPhase.Performed)
            {
                phase = InputActionPhase.Started;
                Raise(started);
            }
            phase = InputActionPhase.Performed;
            Raise(performed);
        }

        /// <summary>Release: canceled with the value back to default, if the action was pressed.</summary>
        public void Release()
        {
            if (!enabled || (phase != InputActionPhase.Started && phase != InputActionPhase.Performed))
            {
                return;
            }
            m_Value = null;
            phase = InputActionPhase.Canceled;
            Raise(canceled);
            phase = InputActionPhase.Waiting;
        }

        private void Raise(Action<CallbackContext> handlers)
        {
            if (handlers == null)
            {
                return;
            }
            var context = new CallbackContext(this, phase, m_Value);
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(context);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;

        public struct CallbackContext
        {
            private readonly object m_Value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action;
                this.phase = phase;
                m_Value = value;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value);
        }
    }

    public sealed class InputActionMap
    {
        private readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }
        public IReadOnlyList<InputAction> actions => m_Actions;
        /// <summary>
        /// True only when the map has actions and every one of them is enabled, so it is false for
        /// an empty map; the Input System's map reports enabled as soon as any one of its actions
        /// is enabled.
        /// </summary>
        public bool enabled => m_Actions.Count > 0 && m_Actions.All(a => a.enabled);

        /// <summary>
        /// Takes any name, including null, empty or one already in the map, and adds it without a
        /// check, whereas the Input System's AddAction throws for an empty name or a name the map
        /// already holds.
        /// </summary>
        public InputAction AddAction(string name, InputActionType type = default, string binding = null)
        {
            var action = new InputAction(name, type, binding) { actionMap = this };
            m_Actions.Add(action);
            return action;
        }

        public void Enable() => m_Actions.ForEach(a => a.Enable());
        public void Disable() => m_Actions.ForEach(a => a.Disable());
    }

    public static class InputSystem
    {
        /// <summary>The actions enabled now, in the order they were enabled (the host finds an action by name here).</summary>
        public static List<InputAction> ListEnabledActions() => new List<InputAction>(InputAction.enabledActions);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>
    /// Empty in this stub, unlike the Input System's AxisControl, which is a float control with
    /// members for reading, clamping and scaling its value.
    /// </summary>
    public class AxisControl
    {
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    /// <summary>
    /// Empty in this stub, unlike the Input System's EnhancedTouchSupport, which has Enable,
    /// Disable and an enabled flag.
    /// </summary>
    public static class EnhancedTouchSupport
    {
    }
}
