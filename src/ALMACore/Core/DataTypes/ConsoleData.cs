namespace ALMACore.Core.DataTypes
{
    /// <summary>
    /// Holder that MainUI imports statically for its console; the console rows themselves are
    /// ConsoleDataClass objects.
    /// </summary>
    public static class ConsoleData
    {
    }
}
