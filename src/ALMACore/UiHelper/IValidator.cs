namespace ALMACore.UiHelper
{
    /// <summary>
    /// Something the user edits that can say whether it is usable, and if not, why.
    /// </summary>
    public interface IValidator
    {
        (bool valid, string message) IsValid();
    }
}
