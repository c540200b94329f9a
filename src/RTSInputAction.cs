/*
 * Builds one input action map, "UI", in code with five button actions bound to keyboard paths. The
 * map must be enabled before any of its actions fire and disabled to stop them. The UI property
 * gives a small struct view over the same actions, so enabling through that view and through the
 * wrapper act on the one shared map.
 */
using UnityEngine.InputSystem;

/// <summary>
/// The input actions of the main window: the "UI" map with its hotkeys, in the form of the
/// wrapper class Unity generates from an input actions asset.
/// </summary>
public class RTSInputAction
{
    private readonly InputActionMap m_UI;
    private readonly InputAction m_UI_Undo;
    private readonly InputAction m_UI_Redo;
    private readonly InputAction m_UI_ControlButton;
    private readonly InputAction m_UI_Delete;
    private readonly InputAction m_UI_RefreshScene;

    public RTSInputAction()
    {
        m_UI = new InputActionMap("UI");
        m_UI_Undo = m_UI.AddAction("Undo", InputActionType.Button, "<Keyboard>/ctrl+z");
        m_UI_Redo = m_UI.AddAction("Redo", InputActionType.Button, "<Keyboard>/ctrl+y");
        // Ctrl alone, as its own action, apart from the Ctrl+Z and Ctrl+Y bindings.
        m_UI_ControlButton = m_UI.AddAction("ControlButton", InputActionType.Button, "<Keyboard>/ctrl");
        m_UI_Delete = m_UI.AddAction("Delete", InputActionType.Button, "<Keyboard>/delete");
        m_UI_RefreshScene = m_UI.AddAction("RefreshScene", InputActionType.Button, "<Keyboard>/f5");
    }

    public void Enable()
    {
        m_UI.Enable();
    }

    public void Disable()
    {
        m_UI.Disable();
    }

    /// <summary>
    /// Each read makes a new struct. Every copy points at this wrapper, so no state is lost between
    /// reads.
    /// </summary>
    public UIActions UI => new UIActions(this);

    public struct UIActions
    {
        private readonly RTSInputAction m_Wrapper;

        public UIActions(RTSInputAction wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction Undo => m_Wrapper.m_UI_Undo;
        public InputAction Redo => m_Wrapper.m_UI_Redo;
        public InputAction ControlButton => m_Wrapper.m_UI_ControlButton;
        public InputAction Delete => m_Wrapper.m_UI_Delete;
        public InputAction RefreshScene => m_Wrapper.m_UI_RefreshScene;

        public void Enable()
        {
            m_Wrapper.m_UI.Enable();
        }

        public void Disable()
        {
            m_Wrapper.m_UI.Disable();
        }
    }
}
