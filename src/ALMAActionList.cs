/*
 * Builds undoable edits for the haul network held by an ALMA object, each one an ActionCommand
 * that pairs a forward ALMAAction with a second ALMAAction that reverses it. Each factory reads
 * the values it will need to restore, such as segment names, flag states, road types, resistances,
 * and location names and types, at the moment it is called, not when the action later runs. Both
 * lambdas capture those values. Undo steps that cover several segments walk the same array as the
 * forward step and index the saved values in step, so each getter must return one entry per
 * segment in input order.
 */
using ALMACore.UiHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;

/// <summary>
/// Every member is a static factory, so the class keeps no undo history or state of its own.
/// </summary>
public class ALMAActionList
{

    /// <summary>
    /// The forward step unjoins every listed segment, then removes or downgrades each location at
    /// its point and logs the result. Undo rejoins each segment under its captured name, then
    /// promotes each location back with its stored name and type, which reverses the order of
    /// deletion.
    /// </summary>
    public static IUndoableAction DeleteBatch(List<(AlmaPoint from, AlmaPoint to)> segments, List<AlmaJunction> locations, string generatedBy, ALMA alma, Logger log)
    {
        // Names are read here, while the segments still exist; currentNames[i] must line up with
        // segments[i] for the rejoin below.
        var currentNames = alma.UIHelper_GetAlmaSegmentNames(segments.ToArray(), log);

        return new ActionCommand(
            new ALMAAction((segments, locations), () =>
            {
                foreach (var (from, to) in segments)
                {
                    alma.UIHelper_RemoveJoinedAlmaSegment(from, to, log);
                }

                foreach (var location in locations)
                {
                    var wasRemoved = alma.UIHelper_RemoveOrDowngradeAlmaLocation(location.Point, log);
                    UnityEngine.Debug.Log($"removed {location} = {wasRemoved}");
                }
            }),

            new ALMAAction((segments, locations), () =>
            {
                // Example: with segments [(a,b),(b,c)] and captured names ["S1","S2"], undo
                // rejoins a–b as S1 and b–c as S2.
                int count = segments.Count;
                for (int i = 0; i < count; i++)
                {
                    var segment = segments[i];
                    alma.UIHelper_JoinAlmaSegment(segment.from, segment.to, currentNames[i], log);
                }

                foreach (var loc in locations)
                {
                    alma.UIHelper_PromoteAlmaPoint(loc.Point, loc.Name, loc.Type, log);
                }
            })
        );
    }
    /// <summary>
    /// surfaceName and generatedBy are passed unchanged to the join call; the undo step needs only
    /// the two points.
    /// </summary>
    public static IUndoableAction JoinAlmaSegment(AlmaPoint from, AlmaPoint to, string generatedBy, string surfaceName, ALMA alma, Logger log)
    {
        // A new segment takes the network's next free name; redo joins it under the same name.
        string name = alma.UIHelper_GetNextUniqueSegmentID(log);
        return new ActionCommand(
            new ALMAAction((from, to), () =>
            {
                alma.UIHelper_JoinAlmaSegment(from, to, name, generatedBy, surfaceName, log);
            }
        ),

        new ALMAAction((from, to), () =>
        {
            alma.UIHelper_RemoveJoinedAlmaSegment(to, from, log);
        })
    );
    }

    /// <summary>
    /// Adding a segment is the same undoable join, including reserving its name at call time.
    /// </summary>
    public static IUndoableAction AddAlmaSegment(AlmaPoint from, AlmaPoint to, string generatedBy, string surfaceName, ALMA alma, Logger log)
    {
        return JoinAlmaSegment(from, to, generatedBy, surfaceName, alma, log);
    }

    /// <summary>
    /// Undo calls RemoveOrDowngrade on the same point to reverse the promotion; no saved values are
    /// passed, because the point, name and type are already captured by the lambdas.
    /// </summary>
    public static IUndoableAction PromoteAlmaPoint(AlmaPoint point, string name, LocationType type, ALMA alma, Logger log)
    {

        return new ActionCommand(
            new ALMAAction(null, () =>
            {
                alma.UIHelper_PromoteAlmaPoint(point, name, type, log);
            }),

            new ALMAAction(null, () =>
            {
                alma.UIHelper_RemoveOrDowngradeAlmaLocation(point, log);
            })
        );
    }

    /// <summary>
    /// The forward step gives every segment the same name. Undo restores each segment's own earlier
    /// name from originals, so segments that had different names each get their own back.
    /// </summary>
    public static IUndoableAction SetAlmaSegmentName((AlmaPoint, AlmaPoint)[] segments, string name, ALMA alma, Logger log)
    {
        var originals = alma.UIHelper_GetAlmaSegmentNames(segments, log);

        return new ActionCommand(
            new ALMAAction(originals, () =>
            {
                foreach ((AlmaPoint, AlmaPoint) p in segments)
                {
                    alma.UIHelper_SetAlmaSegmentName(p, name, log);
                }
            }),

            new ALMAAction(originals, () =>
            {
                // Example: for segments X and Y with originals ["N1","N2"] and name "M", the
                // forward step names both M and undo sets X to N1 and Y to N2.
                var index = 0;
                foreach ((AlmaPoint, AlmaPoint) p in segments)
                {
                    alma.UIHelper_SetAlmaSegmentName(p, originals[index], log);
                    index++;
                }
            })
        );
    }

    /// <summary>
    /// The forward step writes one group name to all segments. Undo writes back the segment names
    /// saved at creation, using the same per-index walk as SetAlmaSegmentName.
    /// </summary>
    public static IUndoableAction SetAlmaSegmentGroupName((AlmaPoint, AlmaPoint)[] segments, string groupName, ALMA alma, Logger log)
    {
        var originals = alma.UIHelper_GetAlmaSegmentNames(segments, log);

        return new ActionCommand(
            new ALMAAction(originals, () =>
            {
                foreach ((AlmaPoint, AlmaPoint) p in segments)
                {
                    alma.UIHelper_SetAlmaSegmentGroupName(p, groupName, log);
                }
            }),

            new ALMAAction(originals, () =>
            {
                var index = 0;

                foreach ((AlmaPoint, AlmaPoint) p in segments)
                {
                    alma.UIHelper_SetAlmaSegmentName(p, originals[index], log);
                    index++;
                }


            })
        );
    }

    /// <summary>
    /// Returns one bool per segment, in input order, true when the segment's flags include
    /// flag.FlagName; an empty array gives an empty result. Only the flag's name is compared, so
    /// its type and index play no part.
    /// </summary>
    private static bool[] GetCurrentSegmentFlags(HaulSegment[] segments, HaulSegmentProperties.HaulSegmentRestrictionFlag flag)
    {
        var list = new List<bool>();
        foreach (HaulSegment s in segments)
        {
            if (s.GetFlags().HasFlag(flag.FlagName))
            {
                list.Add(true);
            }
            else
            {
                list.Add(false);
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// Undo re-adds the same flag instance that was passed in, so the GlobalIndex and type it holds
    /// when undo runs are what get restored.
    /// </summary>
    public static IUndoableAction RemoveGlobalFlag(HaulSegmentProperties.HaulSegmentRestrictionFlag flag, ALMA alma, Logger log)
    {
        return new ActionCommand(
            new ALMAAction(null, () =>
            {
                alma.UIHelper_RemoveGlobalFlag(flag, log);
            }),

            new ALMAAction(null, () =>
            {
                alma.UIHelper_AddGlobalFlag(flag, log);
            })
        );
    }

    public static IUndoableAction AddGlobalFlag(HaulSegmentProperties.HaulSegmentRestrictionFlag flag, int globalIndex, ALMA alma, Logger log)
    {

        // Copies the name and type into a new flag that carries the requested GlobalIndex. The
        // forward and undo steps share this one copy, so undo removes exactly the flag that was
        // added, and the caller's flag object is left unchanged.
        var globalFlag = new HaulSegmentProperties.HaulSegmentRestrictionFlag
        {
            FlagName = flag.FlagName,
            FlagType = flag.FlagType,
            GlobalIndex = globalIndex
        };

        return new ActionCommand(
            new ALMAAction(null, () =>
            {
                alma.UIHelper_AddGlobalFlag(globalFlag, log);
            }),

            new ALMAAction(null, () =>
            {
                alma.UIHelper_RemoveGlobalFlag(globalFlag, log);
            })
        );
    }

    public static IUndoableAction ChangeGlobalFlagName(HaulSegmentProperties.HaulSegmentRestrictionFlag flag, string name, ALMA alma, Logger log)
    {
        // The old name is read before anything runs, so undo still knows it after the rename.
        var original = flag.FlagName;

        return new ActionCommand(
            new ALMAAction(original, () =>
            {
                alma.UIHelper_ChangeGlobalFlagName(flag, name, log);
            }),

            new ALMAAction(original, () =>
            {
                // Undo describes the flag as it looks after the rename, with the new name and the
                // same type and index, so the helper can find it and rename it back. For example,
                // after renaming A to B, undo passes a flag named B along with the name A.
                alma.UIHelper_ChangeGlobalFlagName(new HaulSegmentProperties.HaulSegmentRestrictionFlag
                {
                    FlagName = name,
                    FlagType = flag.FlagType,
                    GlobalIndex = flag.GlobalIndex
                },
                    original,
                    log);
            })
        );
    }

    public static IUndoableAction ChangeGlobalFlagType(HaulSegmentProperties.HaulSegmentRestrictionFlag flag, HaulSegmentProperties.HaulSegmentGeneralAccessFlagType type, ALMA alma, Logger log)
    {
        var original = flag.FlagType;

        return new ActionCommand(
            new ALMAAction(original, () =>
            {

                alma.UIHelper_ChangeGlobalFlagType(flag, type, log);
            }),

            new ALMAAction(original, () =>
            {
                // Same pattern for the type: the flag passed to undo carries the new type so that
                // it matches the current state, and original supplies the old type to restore.
                alma.UIHelper_ChangeGlobalFlagType(new HaulSegmentProperties.HaulSegmentRestrictionFlag
                {
                    FlagName = flag.FlagName,
                    FlagType = type,
                    GlobalIndex = flag.GlobalIndex
                },
                    original,
                    log);

            })
        );
    }
    /// <summary>
    /// The forward step sets the flag to one value on every segment, and undo restores each
    /// segment's own earlier state. For example, if two segments were [true, false] and enabled is
    /// true, the forward step leaves both true and undo sets them back to true and false.
    /// </summary>
    public static IUndoableAction SetAlmaSegmentFlag((AlmaPoint, AlmaPoint)[] segments, HaulSegmentProperties.HaulSegmentRestrictionFlag globalFlag, bool enabled, ALMA alma, Logger log)
    {
        var original = alma.UIHelper_GetAlmaSegmentFlagEnabledList(segments, globalFlag, log);

        return new ActionCommand(
            new ALMAAction(original, () =>
            {
                foreach ((AlmaPoint, AlmaPoint) p in segments)
                {
                    alma.UIHelper_SetAlmaSegmentFlag(p, globalFlag, enabled, log);
                }
            }),

            new ALMAAction(original, () =>
            {
                int index = 0;
                foreach ((AlmaPoint, AlmaPoint) p in segments)
                {
                    alma.UIHelper_SetAlmaSegmentFlag(p, globalFlag, original[index], log);
                    index++;
                }
            })
        );
    }

    public static IUndoableAction SetAlmaRoadType((AlmaPoint, AlmaPoint)[] segments, SegmentRoadType type, ALMA alma, Logger log)
    {
        // Each segment's road type is saved here; the forward step applies one type to all
        // segments, and undo restores the saved types by index.
        var original = alma.UIHelper_GetAlmaSegmentRoadTypes(segments, log);

        return new ActionCommand(
            new ALMAAction(original, () =>
            {
                foreach ((AlmaPoint, AlmaPoint) p in segments)
                {
                    alma.UIHelper_SetAlmaSegmentRoadType(p, type, log);
                }
            }),

            new ALMAAction(original, () =>
            {
                int index = 0;
                foreach ((AlmaPoint, AlmaPoint) p in segments)
                {
                    alma.UIHelper_SetAlmaSegmentRoadType(p, original[index], log);
                    index++;
                }
            })
        );
    }

    public static IUndoableAction SetAlmaSegmentRollingResistance((AlmaPoint, AlmaPoint)[] segments, double rollingResistance, ALMA alma, Logger log)
    {
        // Same save-and-restore scheme for rolling resistance, which is held as one double per
        // segment.
        var original = alma.UIHelper_GetAlmaSegmentRollingResistance(segments, log);

        return new ActionCommand(
            new ALMAAction(original, () =>
            {
                foreach ((AlmaPoint, AlmaPoint) p in segments)
                {
                    alma.UIHelper_SetRollingResistance(p, rollingResistance, log);
                }
            }),

            new ALMAAction(original, () =>
            {
                int index = 0;
                foreach ((AlmaPoint, AlmaPoint) p in segments)
                {
                    alma.UIHelper_SetRollingResistance(p, original[index], log);
                    index++;
                }
            })
        );
    }

    public static IUndoableAction SetAlmaLocationName(AlmaJunction[] locations, string newName, ALMA alma, Logger log)
    {
        // The old names are copied into a new array from each junction's Name when the action is
        // built, so renames made later through this action do not change what undo writes back.
        var originalNames = locations.Select(s => s.Name).ToArray();

        return new ActionCommand(
            new ALMAAction(originalNames, () =>
            {
                foreach (var loc in locations)
                {
                    alma.UIHelper_SetAlmaLocationName(loc, newName, log);
                }
            }),

            new ALMAAction(originalNames, () =>
            {
                var index = 0;
                foreach (var loc in locations)
                {
                    alma.UIHelper_SetAlmaLocationName(loc, originalNames[index], log);
                    index++;
                }
            })
        );
    }

    public static IUndoableAction SetAlmaLocationType(AlmaJunction[] locations, LocationType newType, ALMA alma, Logger log)
    {
        // Same as the names above: each junction's type is copied at build time and restored by
        // index on undo.
        var originalTypes = locations.Select(s => s.Type).ToArray();

        return new ActionCommand(
            new ALMAAction(originalTypes, () =>
            {
                foreach (var loc in locations)
                {
                    alma.UIHelper_SetAlmaLocationType(loc, newType, log);
                }
            }),

            new ALMAAction(originalTypes, () =>
            {
                var index = 0;
                foreach (var loc in locations)
                {
                    alma.UIHelper_SetAlmaLocationType(loc, originalTypes[index], log);
                    index++;
                }
            })
        );
    }

    /// <summary>
    /// The forward step first removes or downgrades the point's location when junction is non-null,
    /// then unjoins each connected segment. Undo rejoins each connected point to point under its
    /// old name, then promotes the point back with the junction's name and type. A null junction
    /// leaves the location untouched in both directions.
    /// </summary>
    internal static IUndoableAction DeleteAlmaPoint(AlmaPoint point, AlmaPoint[] connectedPoints, AlmaJunction junction, string generatedBy, ALMA alma, Logger log)
    {
        // Each segment key is built with AlmaNet.GetKeyPairCode(point, s) for each neighbour, so
        // originalNames[i] belongs to connectedPoints[i].
        var originalNames = alma.UIHelper_GetAlmaSegmentNames(connectedPoints.Select(s => AlmaNet.GetKeyPairCode(point, s)).ToArray(), log);

        return new ActionCommand(
            new ALMAAction(null, () =>
            {
                if (junction != null)
                {
                    alma.UIHelper_RemoveOrDowngradeAlmaLocation(point, null);
                }

                foreach (var connectedPoint in connectedPoints)
                {
                    alma.UIHelper_RemoveJoinedAlmaSegment(connectedPoint, point, log);
                }
            }),

            new ALMAAction(null, () =>
            {
                var count = connectedPoints.Length;
                for (int i = 0; i < count; i++)
                {
                    alma.UIHelper_JoinAlmaSegment(connectedPoints[i], point, originalNames[i], log);
                }

                if (junction != null)
                {
                    alma.UIHelper_PromoteAlmaPoint(point, junction.Name, junction.Type, log);
                }
            })
        );
    }

    /// <summary>
    /// Both end junctions are removed or downgraded before the segment is unjoined. Undo rejoins
    /// the segment under its captured name, then promotes each non-null junction with its stored
    /// name and type. A null j1 or j2 leaves that end untouched.
    /// </summary>
    internal static IUndoableAction DeleteAlmaSegment((AlmaPoint, AlmaPoint) segment, AlmaJunction j1, AlmaJunction j2, string generatedBy, ALMA alma, Logger log)
    {
        var name = alma.UIHelper_GetAlmaSegmentName(segment, log);

        return new ActionCommand(
            new ALMAAction(null, () =>
            {
                if (j1 != null)
                {
                    alma.UIHelper_RemoveOrDowngradeAlmaLocation(j1.Point, null);
                }

                if (j2 != null)
                {
                    alma.UIHelper_RemoveOrDowngradeAlmaLocation(j2.Point, null);
                }

                alma.UIHelper_RemoveJoinedAlmaSegment(segment.Item1, segment.Item2, log);
            }),

            new ALMAAction(null, () =>
            {
                alma.UIHelper_JoinAlmaSegment(segment.Item1, segment.Item2, name, log);
                if (j1 != null)
                {
                    alma.UIHelper_PromoteAlmaPoint(j1.Point, j1.Name, j1.Type, log);
                }

                if (j2 != null)
                {
                    alma.UIHelper_PromoteAlmaPoint(j2.Point, j2.Name, j2.Type, log);
                }
            })
        );

    }

    /// <summary>
    /// Undo promotes the point back using location.Name and location.Type as they are read when
    /// undo runs, because the junction object itself is captured rather than copies of its fields.
    /// </summary>
    internal static IUndoableAction DeleteAlmaLocation(AlmaJunction location, ALMA alma, Logger log)
    {
        return new ActionCommand(
            new ALMAAction(null, () =>
            {
                alma.UIHelper_RemoveOrDowngradeAlmaLocation(location.Point, log);
            }),

            new ALMAAction(null, () =>
            {
                alma.UIHelper_PromoteAlmaPoint(location.Point, location.Name, location.Type, log);
            })
        );
    }
}
