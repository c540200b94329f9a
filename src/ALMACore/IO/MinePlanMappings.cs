using static ALMACore.HaulNet.HaulSegmentProperties;

namespace ALMACore.IO
{
    /// <summary>
    /// The columns of a mine plan CSV file: one row per movement with its source and destination
    /// locations, start and end dates and dry tonnes. Columns starting with the flag prefix hold the
    /// movement's restriction flags.
    /// </summary>
    public class MinePlanMappings : GenericCsvColumnMappings
    {
        public MinePlanMappings()
            : base(new[] { "Source", "Destination", "Start Date", "End Date", "Dry Tonnes" },
                  new[] { GenericCsvColumnMappingsColumnType.String, GenericCsvColumnMappingsColumnType.String, GenericCsvColumnMappingsColumnType.Time, GenericCsvColumnMappingsColumnType.Time, GenericCsvColumnMappingsColumnType.Double },
                  new[] { "source", "destination", "startdate", "enddate", "drytonnes" },
                  new[] { "Flags" },
                  new[] { HaulSegmentRestrictionFlag.FlagPrefix.FlagName })
        {
        }

        public string Source => Column(0);
        public string Destination => Column(1);
        public string StartDate => Column(2);
        public string EndDate => Column(3);
        public string DryTonnes => Column(4);
        public string FlagPrefix => Prefix(0);
    }
}
