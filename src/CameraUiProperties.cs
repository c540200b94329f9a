/*
 * Defines the user-tunable camera, display and console settings as static AlmaUiProperty fields,
 * each built from a (default, label, description) tuple, which C# can only accept through an
 * implicit conversion declared on AlmaUiProperty<T>. The settings are then grouped into
 * AlmaUiPropertyCategory objects, with floats under PropertyValues and booleans under
 * PropertyEnablers, and MainProperties lists those categories. Static initializers run in textual
 * order, so every property field must stay declared above the category that lists it, or the
 * category would capture a field that has not been set yet.
 */
using UnityEngine;

public static class CameraUiProperties
{
    /// <summary>
    /// Keyboard settings. In each tuple the first item is the starting value (elevation 0.005, both
    /// pan directions 0.01), the second the label and the third the description text.
    /// </summary>
    public static readonly AlmaUiProperty<float> elevateSpeedByKey = (0.005f, "KB Elevate Speed", "Controls the rate of elevation when (CTRL +) SPACE is pressed");
    public static readonly AlmaUiProperty<float> panNSSpeedByKey = (0.01f, "KB N/S Pan Speed", "Controls the rate of Forward/Back when W/S is pressed");
    public static readonly AlmaUiProperty<float> panEWSpeedByKey = (0.01f, "KB E/W Pan Speed", "Controls the rate of Left/Right when E/S is pressed");
    public static readonly AlmaUiProperty<float> EQKeyRotateScalar = (10.0f, "KB Rotate Speed", "Controlls the rate of rotation when Q/E is pressed");

    /// <summary>
    /// Mouse1 rotation is split into a base speed and two per-axis scalars, kept as three separate
    /// floats that all go into Mouse1Movements.
    /// </summary>
    public static readonly AlmaUiProperty<float> mouse1RotateSpeed = (0.05f, "Mouse1 Rotate Speed", "Controls the rate of rotation when Mouse1 is dragged");
    public static readonly AlmaUiProperty<float> mouse1xRotateScalar = (1.0f, "Mouse1 x-Rotation Scalar", "Controls the severity of rotation in the relative left/right axis");
    public static readonly AlmaUiProperty<float> mouse1yRotateScalar = (1.0f, "Mouse1 y-Rotation Scalar", "Controls the severity of rotation in the relative up/down axis");

    /// <summary>
    /// Booleans go into PropertyEnablers rather than PropertyValues. Of the two flip flags, only
    /// mouse1FlipX starts true, so by default just the x flag is on.
    /// </summary>
    public static readonly AlmaUiProperty<bool> mouse1RotateAtCamera = (false, "Rotate at Camera (not world)", "Enabled the camera to rotate at its point rather than on a nearby objects in the world scene when initially clicked");
    public static readonly AlmaUiProperty<bool> mouse1FlipY = (false, "Mouse1 Flip y-axis", "Inverts the y-rotation axis when Mouse 1 is dragged");
    public static readonly AlmaUiProperty<bool> mouse1FlipX = (true, "Mouse1 Flip x-axis", "Inverts the x-rotation axis when Mouse 1 is dragged");
    

    /// <summary>
    /// mouse3PanAtCamera is the only enabler in Mouse3Movements.
    /// </summary>
    public static readonly AlmaUiProperty<bool> mouse3PanAtCamera = (false, "Pan from the Camera (not world)", "Enabled the camera to pan from its point rather than relative to nearby objects in the world scene when initlally clicked");

    /// <summary>
    /// Per its label this is in metres. The default of 30000 is far larger than any other camera
    /// default.
    /// </summary>
    public static readonly AlmaUiProperty<float> mouse3MaxPanDistance = (30000f, "Mouse3 Pan maximum Distance (m)", "Controls the maximum distance that the original Pan pivot point can be pushed/pulled away from the camera");

    /// <summary>
    /// By its own description this speed applies only while mouse3PanAtCamera is true.
    /// </summary>
    public static readonly AlmaUiProperty<float> mouse3PanSpeed = (0.005f, "Mouse3 Pan Speed", "Controls the rate of movement when Mouse 3 is dragged. Note: Used if 'Pan from Camera' attribute == true)");


    /// <summary>
    /// The wheel settings mix MouseWheel and mouse3 prefixes, but all six (three floats, three
    /// booleans) end up in MouseWheelMovements.
    /// </summary>
    public static readonly AlmaUiProperty<bool> mouseWheelinvertRotateDirection = (false, "MouseWheel invert axis", "Inverts the axis from off-centre wheel movements");
    public static readonly AlmaUiProperty<float> mouseWheelrotateXMoveSpeed = (5f, "MouseWheel x-Rotation Scalar", "Controls the rate of x-axis rotation when Mouse 3 spun");
    public static readonly AlmaUiProperty<float> mouseWheelrotateYMoveSpeed = (5f, "MouseWheel y-Rotation Scalar", "Controls the rate of y-axis rotation when Mouse 3 spun");
    
    public static readonly AlmaUiProperty<float> mouseWheelMoveSpeed = (0.15f, "MouseWheel Zoom speed", "Controls the rate of zoom when Mouse 3 is spun");
    /// <summary>
    /// These two flags work as a pair according to their descriptions: this one enables moving
    /// toward the cursor, and the next one chooses rotation instead of only panning.
    /// </summary>
    public static readonly AlmaUiProperty<bool> mouse3WheelMoveOrRotateTowardCursorEnabled = (false, "MouseWheel enable camera rotation/pan", "Enables the camera to rotate or pan toward the cursor position");
    public static readonly AlmaUiProperty<bool> mouse3WheelRotateTowardCursor = (false, "MouseWheel enable camera rotate", "Enabled the camera to rotate toward the cursor position instead of only pan");
    


    /// <summary>
    /// The animation flag and two durations in seconds all go into OtherSettings. The pan smoothing
    /// default of 0.01 s is fifty times shorter than the 0.5 s main transition.
    /// </summary>
    public static readonly AlmaUiProperty<bool> enableTransitionAnimation = (true, "Animate camera movements", "Enables the camera movements to transition over a period");
    public static readonly AlmaUiProperty<float> transitionDuration = (0.5f, "Animation duration", "Sets the amount of time (sec) for the animation transtion to complete");
    public static readonly AlmaUiProperty<float> transitionDurationPan = (0.01f, "Pan smoothing duration", "Sets the amount of time (sec) for the animation transtion for pan smoothing to complete. This helps prevent jerky movements");

    /// <summary>
    /// A ratio rather than a distance, defaulting to 0.5.
    /// </summary>
    public static readonly AlmaUiProperty<float> autoZoomBoundsScale = (0.5f, "Autozoom scale", "Sets the ration of the objects space that the camera will sit at during set rotation face angles");

    /// <summary>
    /// The display toggles have no float partner, so MiscDisplay carries an empty PropertyValues
    /// array.
    /// </summary>
    public static readonly AlmaUiProperty<bool> showJunctionsWithoutPromotedNodes = (false, "Show Junctions", "Shows the junctions where more than two segments are connected, but not specifically promoted to Locations");
    public static readonly AlmaUiProperty<bool> showLocationLabels = (true, "Show Location Labels", "Shows the name of the Location above the object");

    /// <summary>
    /// By their descriptions, with defaults 5000 and 1000, the console list is cut back to 1000
    /// entries once it reaches 5000, while consoleLimitItems is true. The counts are float
    /// properties, which fits the float-only PropertyValues arrays.
    /// </summary>
    public static readonly AlmaUiProperty<bool> consoleLimitItems = (true, "Allow clearing items", "If true, <Minimum Console Elements> will remain after the list reaches <Maximum Console Elements>");
    public static readonly AlmaUiProperty<bool> consoleIgnoreInfo = (false, "Ignore \"Info\" Logs ", "Ignores or removes any logs of type \"Info\"");
    public static readonly AlmaUiProperty<float> consoleMaxItemsBeforeClear = (5000f, "Maximum Console Elements", "Clears elements from the Console list once it reaches this number of lines/elements (for all lines, not just filtered logs)");
    public static readonly AlmaUiProperty<float> consoleMinimumListAfterClear = (1000f, "Minimum Console Elements", "If Cleared, the Console will retain this number of lines/elements");


    #region Categories
    /// <summary>
    /// Each category pairs a name in Namexyz with a float array and a bool array. An empty array,
    /// as for PropertyEnablers here, means the category has no toggles.
    /// </summary>
    public static readonly AlmaUiPropertyCategory KeyboardMovements = new AlmaUiPropertyCategory()
    {
        Namexyz = "Keyboard Camera Movements",
        PropertyValues = new AlmaUiProperty<float>[] { elevateSpeedByKey, panNSSpeedByKey, panEWSpeedByKey, EQKeyRotateScalar },
        PropertyEnablers = new AlmaUiProperty<bool>[] { }
    };

    public static readonly AlmaUiPropertyCategory Mouse1Movements = new AlmaUiPropertyCategory()
    {
        Namexyz = "Mouse1 Camera Movements",
        PropertyValues = new AlmaUiProperty<float>[] { mouse1RotateSpeed, mouse1xRotateScalar, mouse1yRotateScalar },
        PropertyEnablers = new AlmaUiProperty<bool>[] { mouse1RotateAtCamera, mouse1FlipY, mouse1FlipX }
    };

    public static readonly AlmaUiPropertyCategory Mouse3Movements = new AlmaUiPropertyCategory()
    {
        Namexyz = "Mouse3 Camera Movements",
        PropertyValues = new AlmaUiProperty<float>[] { mouse3MaxPanDistance, mouse3PanSpeed },
        PropertyEnablers = new AlmaUiProperty<bool>[] { mouse3PanAtCamera }
    };

    public static readonly AlmaUiPropertyCategory MouseWheelMovements = new AlmaUiPropertyCategory()
    {
        Namexyz = "Mouseheel Camera Movements",
        PropertyValues = new AlmaUiProperty<float>[] { mouseWheelrotateXMoveSpeed, mouseWheelrotateYMoveSpeed, mouseWheelMoveSpeed },
        PropertyEnablers = new AlmaUiProperty<bool>[] { mouseWheelinvertRotateDirection, mouse3WheelMoveOrRotateTowardCursorEnabled, mouse3WheelRotateTowardCursor }
    };

    public static readonly AlmaUiPropertyCategory OtherSettings = new AlmaUiPropertyCategory()
    {
        Namexyz = "Misc. Camera Settings",
        PropertyValues = new AlmaUiProperty<float>[] { transitionDuration, transitionDurationPan, autoZoomBoundsScale },
        PropertyEnablers = new AlmaUiProperty<bool>[] { enableTransitionAnimation }
    };

    public static readonly AlmaUiPropertyCategory MiscDisplay = new AlmaUiPropertyCategory()
    {
        Namexyz = "Miscellaneous Display",
        PropertyValues = new AlmaUiProperty<float>[] { },
        PropertyEnablers = new AlmaUiProperty<bool>[] { showJunctionsWithoutPromotedNodes, showLocationLabels }
    };

    public static readonly AlmaUiPropertyCategory MiscConsole = new AlmaUiPropertyCategory()
    {
        Namexyz = "Miscellaneous Console",
        PropertyValues = new AlmaUiProperty<float>[] { consoleMaxItemsBeforeClear, consoleMinimumListAfterClear },
        PropertyEnablers = new AlmaUiProperty<bool>[] { consoleLimitItems, consoleIgnoreInfo }
    };
    #endregion

    /// <summary>
    /// Holds all seven categories, in an order that differs from declaration order:
    /// KeyboardMovements, declared first, comes fifth here.
    /// </summary>
    public static readonly AlmaUiPropertyCategory[] MainProperties = new AlmaUiPropertyCategory[]
    {
        Mouse1Movements,
        Mouse3Movements,
        MouseWheelMovements,
        OtherSettings,
        KeyboardMovements,
        MiscDisplay,
        MiscConsole
    };
}
