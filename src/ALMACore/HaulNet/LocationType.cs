namespace ALMACore.HaulNet
{
    /// <summary>
    /// What a named point of the network is. Junction is a named point that is none of the three
    /// working locations; BenchExit is where trucks load, Crusher where they dump, Stockpile where
    /// material is stored.
    /// </summary>
    public enum LocationType
    {
        Junction,
        BenchExit,
        Stockpile,
        Crusher
    }
}
