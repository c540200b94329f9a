/// <summary>
/// What a left drag does in the scene besides selecting: set by the tool group buttons.
/// </summary>
public enum Mouse1AlternativeMode
{
    None,
    Select = None,
    ZoomIn,
    ZoomOut,
    Rotate,
    Pan
}
