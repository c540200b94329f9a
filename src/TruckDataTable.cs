/*
 * Turns a Truck into a row of display strings, each a number with one decimal place, and keeps the
 * Truck itself in OriginalObject; TruckDataSO only holds a list of these rows.
 */
using ALMACore.Equipment;
using System.Collections.Generic;
using UnityEngine;

public class TruckDataSO : ScriptableObject
{
    public List<TruckDataClass> list;
    public TruckDataSO(List<TruckDataClass> list)
    {
        this.list = list;
    }
}

public class TruckDataClass
{
    public string Name { get; set; }
    public string Payload { get; set; }
    public string MaxSpeedForward { get; set; }
    public string MaxSpeed10pcFwd { get; set; }
    public string MaxSpeedReverse { get; set; }
    public string MaxSpeed10pcRev { get; set; }
    public string MaxSpeed45deg { get; set; }
    public string MaxSpeed90deg { get; set; }
    public string MaxSpeed135deg { get; set; }
    public Truck OriginalObject { get; set; }

    public TruckDataClass(Truck truck)
    {
        Name = truck.VisibleName;
        // Payload is divided by 1000 before formatting, so 220000 shows as 220.0, with the decimal
        // separator of the current culture.
        Payload = (truck.Payload / 1_000d).ToString("F1");
        var rimpull = truck.GetRimpullForProfileName("");
        // Prepare is called on both curves before any speed is read from them.
        rimpull.Prepare();
        var retard = truck.GetRetardForProfileName("");
        retard.Prepare();
        // Every speed is multiplied by 3.6, the factor that converts metres per second to
        // kilometres per hour.
        MaxSpeedForward = (rimpull.GetMaxSpeed() * 3.6).ToString("F1");
        MaxSpeed10pcFwd = (rimpull.GetSpeedForForce(truck.getMass(true) * 0.1, 1.0) * 3.6).ToString("F1");
        MaxSpeed10pcRev = (retard.GetSpeedForForce(truck.getMass(true) * 0.1, 1.0) * 3.6).ToString("F1");
        MaxSpeedReverse = (retard.GetMaxSpeed() * 3.6).ToString("F1");
        var points = truck.GetSpeedByDeflection(true);
        MaxSpeed45deg = (points.interpolateSpeed(45) * 3.6).ToString("F1");
        MaxSpeed90deg = (points.interpolateSpeed(90) * 3.6).ToString("F1");
        MaxSpeed135deg = (points.interpolateSpeed(135) * 3.6).ToString("F1");
        OriginalObject = truck;
    }
}
