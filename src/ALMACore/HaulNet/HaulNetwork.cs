using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ALMACore.HaulNet.Optimiser;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace ALMACore.HaulNet
{
    /// <summary>
    /// A haul network as files hold it: segments as strings of points, the locations and the global
    /// restriction flags.
    /// </summary>
    public class HaulNetwork
    {
        public HaulSegmentList Segments { get; set; } = new HaulSegmentList();
        public List<AlmaJunction> Locations { get; set; } = new List<AlmaJunction>();
        public List<HaulSegmentRestrictionFlag> GlobalFlags { get; set; } = new List<HaulSegmentRestrictionFlag>();

        /// <summary>
        /// The optimiser's network: each pair of neighbouring points of a string becomes a segment
        /// with the string's names, road type, rolling resistance (if it has one) and flags.
        /// </summary>
        public AlmaNet ToAlmaNet()
        {
            var net = new AlmaNet();
            foreach (var flag in GlobalFlags)
                net.AddGlobalFlag(flag);
            foreach (var s in Segments)
            {
                var name = new AlmaNet.AlmaSegmentName(s.OriginalName, s.GroupName, s.GeneratedBy);
                for (int i = 1; i < s.Points.Count; i++)
                {
                    if (!net.JoinSegment(s.Points[i - 1], s.Points[i], name, s.RollingResistance))
                        continue;
                    var segment = net.GetSegment(s.Points[i - 1], s.Points[i]);
                    segment.RoadType = s.RoadType;
                    foreach (var flag in s.Flags)
                        net.SetSegmentFlag(segment.From, segment.To, flag, true);
                }
            }
            foreach (var j in Locations)
                net.SetLocation(j.Point, j.Name, j.Type);
            net.IsDirty = false;
            return net;
        }

        /// <summary>
        /// A network of one two-point string per segment, numbered from 1, as the export writes it.
        /// </summary>
        public static HaulNetwork FromAlmaNet(AlmaNet net)
        {
            var haulNet = new HaulNetwork
            {
                Locations = net.Junctions.Select(j => j.Clone()).ToList(),
                GlobalFlags = net.GlobalFlags.OrderBy(f => f.GlobalIndex).Select(f => f.Clone()).ToList()
            };
            int id = 1;
            foreach (var s in net.Segments)
            {
                haulNet.Segments.Add(new HaulSegment
                {
                    OriginalID = (id++).ToString(CultureInfo.InvariantCulture),
                    OriginalName = s.Name.Name,
                    GroupName = s.Name.GroupName,
                    GeneratedBy = s.Name.GeneratedBy,
                    Points = new List<AlmaPoint> { s.From, s.To },
                    RoadType = s.RoadType,
                    RollingResistance = s.RollingResistance,
                    Flags = new HaulSegmentFlagList(s.Flags.Select(f => f.Clone()))
                });
            }
            return haulNet;
        }
    }
}
