namespace ALMACore.HaulNet
{
    /// <summary>
    /// The kind of road a segment is: a standard haul road, a road under trolley line, or another
    /// kind.
    /// </summary>
    public enum SegmentRoadType
    {
        Standard,
        Trolley,
        Other
    }
}
