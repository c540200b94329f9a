/*
 * Wraps each movement of a mine plan in a row object for display, holding string copies of its
 * source, destination, date range and tonnage plus validity flags. Spawn walks every date's
 * movement list and numbers the rows consecutively, and CompareTo orders rows by that number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using ALMACore.MinePlanning;
using UnityEngine;
using UnityEngine.UIElements;

public class MinePlanDataClass : IComparable<MinePlanDataClass>
{
    public int Index { get; set; }
    public string Source { get; set; }
    public bool ValidSource { get; set; }
    public AlmaPoint SourcePoint { get; set; }
    public string Destination { get; set; }
    public AlmaPoint DestinationPoint { get; set; }
    public bool ValidDestination { get; set; }
    public string Date { get; set; }
    public string Tonnes { get; set; }
    public HaulSegmentProperties.HaulSegmentFlagList Flags { get; set; }
    
    public string PathValid { get; set; }
    public bool ValidPathBool { get; set; }
    public string TravelTimeLoaded { get; set; }
    public string TravelTimeEmpty { get; set; }
    public bool ValidTravelTimeLoaded { get; set; }
    public bool ValidTravelTimeEmpty { get; set; }

    public MinePlanMovement Movement { get; set; }

    public bool ValidLocation => ValidSource && ValidDestination;

    /// <summary>
    /// Copies the movement's fields into display strings: the date becomes "start-&gt;end", and
    /// path validity and both travel times start as the "..." placeholder instead of being computed
    /// here.
    /// </summary>
    public MinePlanDataClass(int index, MinePlanMovement mvmt, ReadOnlyAlmaNet net)
    {
        Movement = mvmt;
        Index = index;
        Source = mvmt.Source;
        Destination = mvmt.Destination;
        Date = mvmt.StartDate.ToString() + "->" + mvmt.EndDate.ToString();
        Tonnes = mvmt.DryTonnes.ToString();
        Flags = mvmt.Flags;
        PathValid = "...";
        TravelTimeLoaded = "...";
        TravelTimeEmpty = "...";

    }

    public int CompareTo(MinePlanDataClass other)
    {
        return Index.CompareTo(other.Index);
    }

    internal static List<MinePlanDataClass> SpawnTree(MinePlan plan, ReadOnlyAlmaNet net)
    {
        return new List<MinePlanDataClass>();
    }

    /// <summary>
    /// Numbers rows from 1 in the order the plan's dictionary yields its dates, continuing across
    /// dates, so two dates with 2 and 3 movements give indices 1 to 5.
    /// </summary>
    internal static List<MinePlanDataClass> Spawn(MinePlan plan, ReadOnlyAlmaNet net)
    {
        List<MinePlanDataClass> mdata = new List<MinePlanDataClass>();
        int index = 1;
        foreach (KeyValuePair<DateTime, List<MinePlanMovement>> entry in plan.MinePlanMovements)
        {
            var mvmts = entry.Value;
            
            foreach (MinePlanMovement mvmt in mvmts)
            {
                mdata.Add(new MinePlanDataClass(index++, mvmt, net));
            }
        }

        return mdata;
    }
}
