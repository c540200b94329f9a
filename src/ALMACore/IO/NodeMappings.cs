namespace ALMACore.IO
{
    /// <summary>
    /// The columns of a nodes CSV file: one row per location with its name, type and coordinates.
    /// </summary>
    public class NodeMappings : GenericCsvColumnMappings
    {
        public NodeMappings() : this("name", "type", "x", "y", "z")
        {
        }

        public NodeMappings(string name, string type, string x, string y, string z)
            : base(new[] { "Name", "Type", "X", "Y", "Z" },
                  new[] { GenericCsvColumnMappingsColumnType.String, GenericCsvColumnMappingsColumnType.String, GenericCsvColumnMappingsColumnType.Double, GenericCsvColumnMappingsColumnType.Double, GenericCsvColumnMappingsColumnType.Double },
                  new[] { name, type, x, y, z },
                  new string[0],
                  new string[0])
        {
        }

        public string Name => Column(0);
        public string Type => Column(1);
        public string X => Column(2);
        public string Y => Column(3);
        public string Z => Column(4);
    }
}
