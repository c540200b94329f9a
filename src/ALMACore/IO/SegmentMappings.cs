using static ALMACore.HaulNet.HaulSegmentProperties;

namespace ALMACore.IO
{
    /// <summary>
    /// The columns of a segments CSV file: a segment is the rows of one id, start point first and
    /// end point last, each with the segment's name and coordinates. Columns starting with the flag
    /// prefix hold restriction flags, those starting with the road type prefix road types. The
    /// optional columns group, generatedby and rr (rolling resistance, a fraction) are read when
    /// present.
    /// </summary>
    public class SegmentMappings : GenericCsvColumnMappings
    {
        public const string GroupColumn = "group";
        public const string GeneratedByColumn = "generatedby";
        public const string RollingResistanceColumn = "rr";

        public SegmentMappings() : this("id", "name", "x", "y", "z", HaulSegmentRestrictionFlag.FlagPrefix, HaulSegmentRoadTypeFlag.FlagPrefix)
        {
        }

        public SegmentMappings(string id, string name, string x, string y, string z, HaulSegmentRestrictionFlag flagTemplate, HaulSegmentRoadTypeFlag roadTypeTemplate)
            : base(new[] { "ID", "Name", "X", "Y", "Z" },
                  new[] { GenericCsvColumnMappingsColumnType.String, GenericCsvColumnMappingsColumnType.String, GenericCsvColumnMappingsColumnType.Double, GenericCsvColumnMappingsColumnType.Double, GenericCsvColumnMappingsColumnType.Double },
                  new[] { id, name, x, y, z },
                  new[] { "Flags", "Road type" },
                  new[] { flagTemplate?.FlagName ?? "", roadTypeTemplate?.FlagName ?? "" })
        {
        }

        public string ID => Column(0);
        public string Name => Column(1);
        public string X => Column(2);
        public string Y => Column(3);
        public string Z => Column(4);
        public string FlagPrefix => Prefix(0);
        public string RoadTypePrefix => Prefix(1);
    }
}
