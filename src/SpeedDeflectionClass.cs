/*
 * Holds one editable speed and key-value row, multiplying Speed by 3.6 when built from a
 * SpeedByValue and dividing it back in Data.
 */
using ALMACore.Equipment;

public class SpeedDeflectionClass
{
    public double Speed;
    public double KeyValue;


    double scalar = 3.6;
    public SpeedDeflectionClass()
    {
    }

    public SpeedDeflectionClass(SpeedByValue data)
    {
        Speed = data.Speed * scalar;
        KeyValue = data.KeyValue;
    }

    public SpeedByValue Data
    {
        get
        {
            return new SpeedByValue(KeyValue, Speed / scalar);
        }
    }
}
