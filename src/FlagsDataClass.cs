/*
 * Wraps one segment restriction flag with display fields: its name, its type as text and an
 * enabled state. Lists of these wrappers sort by name, then by type.
 */
using ALMACore.HaulNet;
using static ALMACore.HaulNet.HaulSegmentProperties;

public class FlagsDataClass : System.IComparable<FlagsDataClass>
{
    private bool enabled;
    public bool IsEnabled
    {
        get { return enabled; }
        set
        {
            enabled = value;
        }
    }
    public string Name { get; set; }
    public string Type { get; set; }
    public bool ShowSegments { get; set; }

    public HaulSegmentRestrictionFlag Flag { get; set; }

    public FlagsDataClass(HaulSegmentRestrictionFlag flag, bool isEnabled = false)
    {
        IsEnabled = isEnabled;
        Name = flag.FlagName;
        Type = flag.FlagType.ToString();
        Flag = flag;
        ShowSegments = false;
    }

    /// <summary>
    /// Ties on Name fall back to comparing Type as a string, so those flags are ordered by the text
    /// ToString produced for FlagType.
    /// </summary>
    public int CompareTo(FlagsDataClass other)
    {
        var res = Name.CompareTo(other.Name);
        if (res == 0)
        {
            res = Type.CompareTo(other.Type);
        }

        return res;
    }

}
