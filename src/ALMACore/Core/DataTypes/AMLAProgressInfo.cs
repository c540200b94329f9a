namespace ALMACore.Core.DataTypes
{
    /// <summary>
    /// One progress report: the percentage, the stage it belongs to and its kind.
    /// </summary>
    public class AMLAProgressInfo
    {
        public int Percent;
        public string Stage;
        public ALMAProgressType Type;

        public AMLAProgressInfo(int percent, string stage, ALMAProgressType type)
        {
            Percent = percent;
            Stage = stage;
            Type = type;
        }
    }
}
