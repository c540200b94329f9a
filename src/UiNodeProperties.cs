/*
 * Gathers the combined values of the selected nodes for display. Callers reset with SetNew, then
 * fill the values, Count and Multiple flags, and finally run Update, which copies each computed
 * underscore getter into its plain Str field.
 */
using ALMACore.HaulNet;

/// <summary>
/// Combined properties of the selected nodes. Differing coordinates show "..." rather than
/// "&lt;multiple&gt;".
/// </summary>
public class UiNodeProperties
{
    public bool MultipleName, MultipleType, MultipleX, MultipleY, MultipleZ;
    public LocationType Type;
    public double X, Y, Z;
    public string Name;
    public int Count;

    public string NameStr = "";
    public string TypeStr = "";
    public string XStr = "";
    public string YStr = "";
    public string ZStr = "";

    public string _NameStr
    {
        get => (!MultipleName) ? Name : "<multiple>";
    }
    public string _TypeStr
    {
        get => (!MultipleType) ? Type.ToString() : "<multiple>";
    }
    public string _XStr
    {
        // Three decimals, so 12.3456 shows as "12.346".
        get => (!MultipleX) ? X.ToString("F3") : "...";
    }
    public string _YStr
    {
        get => (!MultipleY) ? Y.ToString("F3") : "...";
    }
    public string _ZStr
    {
        get => (!MultipleZ) ? Z.ToString("F3") : "...";
    }

    /// <summary>
    /// The Str fields change only when this runs, so they keep their old text after any value
    /// changes until it is called again.
    /// </summary>
    public void Update()
    {
        NameStr = _NameStr;
        TypeStr = _TypeStr;
        XStr = _XStr;
        YStr = _YStr;
        ZStr = _ZStr;
    }
    /// <summary>
    /// Resets everything before a new selection is gathered.
    /// </summary>
    internal void SetNew()
    {
        // The Str fields are not reset here and keep the previous selection's text until Update
        // runs.
        MultipleName = false;
        MultipleType = false;
        MultipleX = false;
        MultipleY = false;
        MultipleZ = false;
        Count = 0;
        Name = "";
        // Type returns to the enum's default value, which _TypeStr then prints by name.
        Type = default;
        X = 0;
        Y = 0;
        Z = 0;
    }
}
