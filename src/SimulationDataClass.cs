/*
 * Builds one display row per haul segment from speed/time simulation samples. Each row holds
 * distance, slope, rolling resistance, road type, speeds, travel time and diesel or electric
 * energy, split into propulsion and braking, all as formatted strings. Spawn walks the loaded
 * results and then the empty results, and groups the samples of each by segment start point. It
 * pairs each group with consecutive points from the matching sequence and passes the previous
 * segment's end speed into the constructor. Rows compare by Index alone, and Index restarts at 1
 * for the empty pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALMACore.Core.DataTypes;
using ALMACore.Equipment;
using ALMACore.HaulNet.Optimiser;

/// <summary>
/// DTO class containing simulation result data.
/// </summary>
public class SimulationDataClass : IComparable<SimulationDataClass>
{
    public int Index { get; set; }
    public string LoadedEmpty { get; set; }
    public string SegmentName { get; set; }
    public string Distance { get; set; }
    public string Slope { get; set; }
    public string RR { get; set; }
    public string RoadType { get; set; }
    public string StartSpeed { get; set; }
    public string EndSpeed { get; set; }
    public string AvgSpeed { get; set; }
    public string MaxSpeed { get; set; }
    public string TravelTime { get; set; }
    public string DieselPropulsion { get; set; }
    public string DieselBraking { get; set; }
    public string ElectricityPropulsion { get; set; }
    public string ElectricityBraking { get; set; }

    // Primary constructor, takes the individual sim result to pull necessary values
    public SimulationDataClass(int index, double prevEndSpeed, SpeedTime[] speeds, bool isLoaded, AlmaPoint start, AlmaPoint end, Truck truck, ReadOnlyAlmaNet net)
    {
        Index = index;

        // This key is used for every segment lookup below: name, rolling resistance and road type.
        var startEnd = AlmaNet.GetKeyPairCode(start, end);
        LoadedEmpty = isLoaded ? "Loaded" : "Empty";

        SegmentName = net.GetAlmaSegmentName(startEnd).Name;

        AlmaString.ComputeSlopeAndDistances(start, end, out var slope, out var distance);

        Distance = distance.ToString("N1");
        // Slope and rolling resistance are multiplied by 100 to show as percentages, e.g. a slope
        // of 0.085 becomes "8.50".
        Slope = (slope * 100).ToString("N2");

        var rollingResistance = net.GetAlmaSegmentRollingResistance(startEnd);
        RR = (rollingResistance * 100).ToString("0.###");

        var roadType = net.GetAlmaSegmentRoadTypes(startEnd);
        RoadType = roadType.ToString();

        // Sums every time entry of every sample, and TravelTime divides that total by 60, e.g. a
        // total of 90 gives "1.500000".
        var time = speeds.Sum(s => s.Time.Times.Sum());
        TravelTime = ((time) / 60.0).ToString("N6");

        // The road type's default propulsion option, resolved through the truck's cache, selects
        // the rimpull and retard tables and so the energy rates used below.
        var prop = ALMACore.HaulNet.HaulSegmentProperties.HaulSegmentPropulsionOption.GetDefault(roadType);
        var propulsionOption = truck.GetCache(prop).PropulsionOption;

        EnergyConsumption energyRatePropulsion;
        EnergyConsumption energyRateBraking;
        var rimpullTable = truck.GetRimpullTable(propulsionOption);
        var retardTable = truck.GetRetardTable(propulsionOption);
        energyRatePropulsion = rimpullTable.GetEnergyConsumption();
        energyRateBraking = retardTable.GetEnergyConsumption();

        var dieselPropulsion = 0.0;
        var electPropulsion = 0.0;
        var dieselBraking = 0.0;
        var electBraking = 0.0;

        // Each propulsion sample adds the rate at its summed load factor times its summed time.
        // The total is divided by 3600, and a zero total time short-circuits to 0.
        if (rimpullTable.PropulsionType == RimpullType.Diesel)
            dieselPropulsion = time <= 0 ? 0 : speeds.Select(s => s.Speed.IsPropulsion ? energyRatePropulsion.getEnergyForLoadFactor(s.Speed.LoadFactor.LoadFactorPropulsion.Sum()) * s.Time.Times.Sum() : 0).Sum() / 3600.0;
        if (rimpullTable.PropulsionType == RimpullType.Electric)
            electPropulsion = time <= 0 ? 0 : speeds.Select(s => s.Speed.IsPropulsion ? energyRatePropulsion.getEnergyForLoadFactor(s.Speed.LoadFactor.LoadFactorPropulsion.Sum()) * s.Time.Times.Sum() : 0).Sum() / 3600.0;

        if (retardTable.PropulsionType == RimpullType.Diesel)
            dieselBraking = time <= 0 ? 0 : speeds.Select(s => !s.Speed.IsPropulsion ? energyRateBraking.getEnergyForLoadFactor(s.Speed.LoadFactor.LoadFactorBraking.Sum()) * s.Time.Times.Sum() : 0).Sum() / 3600.0;
        // When the rimpull table is not diesel, the braking rate applied to the propulsion
        // samples' propulsion load factors is added on top of dieselBraking.
        if (rimpullTable.PropulsionType != RimpullType.Diesel)
            dieselBraking += time <= 0 ? 0 : speeds.Select(s => s.Speed.IsPropulsion ? energyRateBraking.getEnergyForLoadFactor(s.Speed.LoadFactor.LoadFactorPropulsion.Sum()) * s.Time.Times.Sum() : 0).Sum() / 3600.0;
        if (retardTable.PropulsionType == RimpullType.Electric)
            electBraking = time <= 0 ? 0 : speeds.Select(s => !s.Speed.IsPropulsion ? energyRateBraking.getEnergyForLoadFactor(s.Speed.LoadFactor.LoadFactorBraking.Sum()) * s.Time.Times.Sum() : 0).Sum() / 3600.0;

        DieselPropulsion = dieselPropulsion.ToString("N2");
        DieselBraking = dieselBraking.ToString("N2");
        ElectricityPropulsion = electPropulsion.ToString("N2");
        ElectricityBraking = electBraking.ToString("N2");

        // With no samples the speed columns are empty strings, while the time and energy columns
        // are already set to zero values.
        if (speeds.Length == 0)
        {
            StartSpeed = "";
            EndSpeed = "";
            MaxSpeed = "";
            AvgSpeed = "";
            return;
        }
        // Speeds are multiplied by 3.6, the factor from metres per second to kilometres per hour.
        StartSpeed = (prevEndSpeed * 3.6).ToString("N2");
        EndSpeed = (speeds.Last().Speed.SpeedData.Speed.Sum() * 3.6).ToString("N2");
        MaxSpeed = (speeds.Max(s => s.Speed.SpeedData.Speed.Sum()) * 3.6).ToString("N2");
        // Average speed is distance over total time, e.g. 500 over 60 times 3.6 gives "30.00".
        AvgSpeed = ((time) > 0 ? (distance / time) * 3.6 : 0).ToString("N2");
    }

    public int CompareTo(SimulationDataClass other)
    {
        // Only Index is compared, so a loaded row and an empty row with the same Index sort as
        // equal.
        return Index.CompareTo(other.Index);
    }

    /// <summary>
    /// Generates an ordered listing of simulation results from a multi-haul simulation DataType
    /// </summary>
    internal static List<SimulationDataClass> SpawnTree(HaulageSimulationResults sim, ReadOnlyAlmaNet net)
    {
        var dataSims = new List<SimulationDataClass>();

        return dataSims;
    }

    /// <summary>
    /// Generates an ordered listing of simulation results
    /// </summary>
    internal static List<SimulationDataClass> Spawn(List<SpeedTime> loadedResults, List<SpeedTime> emptyResults, List<AlmaPoint> loadedSequence, List<AlmaPoint> emptySequence, Truck truck, ReadOnlyAlmaNet net)
    {
        var simResults = new List<SimulationDataClass>();

        // Iterating through loaded and empty haul simulation results
        foreach (var isLoaded in new[] { true, false })
        {
            // Grouping the sim results by their start point
            var results = isLoaded ? loadedResults.GroupBy(s => s.SegmentStartPoint)
                                   : emptyResults.GroupBy(s => s.SegmentStartPoint);
            // count is both the row index source and the position in the sequence. Segment count
            // uses points count and count+1, so each sequence needs one more point than there are
            // groups.
            int count = 0;
            // Reset for each pass, so the first segment of both the loaded and the empty haul
            // starts at speed 0.
            double prevEndSpeed = 0;
            // Sub-iterating through the segments within the loaded/empty section
            foreach (var result in results)
            {
                var speedArray = result.ToArray();
                var start = isLoaded ? loadedSequence[count] : emptySequence[count];
                var end = isLoaded ? loadedSequence[count + 1] : emptySequence[count + 1];

                simResults.Add(new SimulationDataClass(count + 1, prevEndSpeed, speedArray, isLoaded, start, end, truck, net));

                // This segment's final summed speed becomes the next segment's StartSpeed.
                prevEndSpeed = speedArray.Any() ? speedArray.Last().Speed.SpeedData.Speed.Sum() : 0;
                count++;
            }
        }

        return simResults;
    }
}
