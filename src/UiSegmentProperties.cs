/*
 * Combines the properties of one or more selected segments. Each Multiple flag marks a field whose
 * values differ across the selection. Update writes formatted text into the plain string fields
 * and shows "<multiple>" wherever a flag is set. SetNew clears the flags and values before a new
 * selection is gathered.
 */
using static ALMACore.HaulNet.Optimiser.AlmaNet;
using ALMACore.HaulNet;
using System.Collections.Generic;
using ALMACore.HaulNet.Optimiser;

public class UiSegmentProperties
{
    public bool MultipleLength;
    public bool MultipleSlope;
    public bool MultipleRR;
    public bool MultipleRoadTypes;
    public bool MultipleConnections;
    public bool MultipleSegmentName, MultipleGroupName;
    public int Count;

    public double Length;
    public double Slope;
    public double RR;
    public int Connections;
    public AlmaSegmentName Name;
    public SegmentRoadType RoadType;
    public Dictionary<int, (bool, bool)> flagList;

    public string LengthStr = "";
    public string SlopeStr = "";
    public string RRStr = "";
    public string ConnectionsStr = "";
    public string SegmentNameStr = "";
    public string GroupNameStr = "";
    public string TypeStr = "";


    public string _LengthStr
    {
        // F1 keeps one decimal, so 12.34 gives "12.3m".
        get => (!MultipleLength) ? Length.ToString("F1") + "m" : "<multiple>";
    }
    public string _SlopeStr
    {
        // The ratio is shown as a percentage, so 0.05 gives "5.00%".
        get => (!MultipleSlope) ? (Slope * 100).ToString("F2") + "%" : "<multiple>";
    }
    public string _RRStr
    {
        get => (!MultipleRR) ? (RR * 100).ToString("F2") + "%" : "<multiple>";
    }
    public string _ConnectionsStr
    {
        // N0 groups digits by the current culture, so 1234 gives "1,234" where the separator is a
        // comma.
        get => (!MultipleConnections) ? Connections.ToString("N0") : "<multiple>";
    }
    public string _SegmentNameStr
    {
        get => (!MultipleSegmentName) ? Name.Name : "<multiple>";
    }
    public string _GroupNameStr
    {
        get => (!MultipleGroupName) ? Name.GroupName : "<multiple>";
    }
    public string _TypeStr
    {
        get => (!MultipleRoadTypes) ? RoadType.ToString() : "<multiple>";
    }

    /// <summary>
    /// The string fields change only here, so after SetNew or any other change to values or flags
    /// they keep their old text until Update is called again.
    /// </summary>
    public void Update()
    {
        LengthStr = _LengthStr;
        SlopeStr = _SlopeStr;
        RRStr = _RRStr;
        ConnectionsStr = _ConnectionsStr;
        SegmentNameStr = _SegmentNameStr;
        GroupNameStr = _GroupNameStr;
        TypeStr = _TypeStr;
    }

    internal void SetNew()
    {
        MultipleSegmentName = false;
        MultipleGroupName = false;
        MultipleLength = false;
        MultipleSlope = false;
        MultipleConnections = false;
        MultipleRoadTypes = false;
        MultipleRR = false;
        Count = 0;
        // The flag map and the name are replaced with new objects rather than cleared, so
        // references held elsewhere to the old ones do not change.
        flagList = new();
        Length = 0;
        Slope = 0;
        RR = 0;
        Connections = 0;
        Name = new("", "", "");
    }
}
