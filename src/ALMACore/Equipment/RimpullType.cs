namespace ALMACore.Equipment
{
    /// <summary>
    /// What drives (or brakes) the truck along a rimpull or retard curve. The first member stands
    /// for no type and is not offered as a choice.
    /// </summary>
    public enum RimpullType
    {
        Undefined,
        Diesel,
        Electric
    }
}
