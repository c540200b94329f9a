/*
 * Holds one editable speed and key-value row, multiplying Speed by 3.6 and KeyValue by 100 when
 * built from a SpeedByValue, with Data dividing both back.
 */
using ALMACore.Equipment;

public class SpeedGradeClass
{
    public double Speed;
    public double KeyValue;

    private double speedScalar = 3.6;
    private double percentScalar = 100;

    public SpeedGradeClass()
    {
    }

    public SpeedGradeClass(SpeedByValue data)
    {
        Speed = data.Speed * speedScalar;
        KeyValue = data.KeyValue * percentScalar;
    }

    public SpeedByValue Data
    {
        get
        {
            return new SpeedByValue(KeyValue / percentScalar, Speed/speedScalar);
        }
    }
}
