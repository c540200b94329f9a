/*
 * Holds the engine simulation settings as editable AlmaUiProperty fields grouped into categories,
 * and maps them to and from the ALMACore.Parameters objects PropertiesCore and PropertiesHaulnet.
 * GetPropertiesCore and GetPropertiesHaulnet start from each type's Default and overwrite the
 * mapped members with the current UI values, converting units where the two sides differ.
 * SetPropertiesCore and SetPropertiesHaulnet copy the other way, then store the given object in
 * CoreProperties or NetProperties. The getters never read or write those two fields.
 */
using ALMACore.Parameters;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public static class EngineProperties
{
    /// <summary>
    /// Hold the last objects passed to the setters. Until a setter is called they keep the Default
    /// values, and nothing in this class reads them.
    /// </summary>
    public static PropertiesHaulnet NetProperties = PropertiesHaulnet.Default;
    public static PropertiesCore CoreProperties = PropertiesCore.Default;

    /// <summary>
    /// Four throttle and brake transition flags, all off by default. They map one to one onto the
    /// Behaviour transition flags and appear only in the ThrottleTransition category.
    /// </summary>
    public static AlmaUiProperty<bool> behaviourAccelTransOnEnable = (false, "Accel. Transition-on", "Enables the throttle-on transition behaviour. <requires Operator Behaviour module to be loaded into AlmaSim from AlmaCore>");
    public static AlmaUiProperty<bool> behaviourAccelTransOffEnable = (false, "Accel. Transition-off", "Enables the throttle-off transition behaviour. <requires Operator Behaviour module to be loaded into AlmaSim from AlmaCore>");
    public static AlmaUiProperty<bool> behaviourDecelTransOnEnable = (false, "Decel. Transition-on", "Enables the braking-on transition behaviour. <requires Operator Behaviour module to be loaded into AlmaSim from AlmaCore>");
    public static AlmaUiProperty<bool> behaviourDecelTransOffEnable = (false, "Decel. Transition-off", "Enables the braking-off transition behaviour. <requires Operator Behaviour module to be loaded into AlmaSim from AlmaCore>");

    /// <summary>
    /// Distances in metres, copied to and from Behaviour with no unit conversion. Incoming values
    /// are cast back to float.
    /// </summary>
    public static AlmaUiProperty<float> brakingDistanceLoaded = (200f, "Braking distance Loaded (m)", "Controls the maximum speed such that the truck can safety come to a stop using 100% Retard when travelling Loaded. This will dynamically adjust the Retard % Use of Maximum to allow braking within the specified distance.");
    public static AlmaUiProperty<float> brakingDistanceEmpty = (200f, "Braking distance Empty (m)", "Controls the maximum speed such that the truck can safety come to a stop using 100% Retard when travelling Empty. This will dynamically adjust the Retard % Use of Maximum to allow braking within the specified distance.");

    /// <summary>
    /// Percentages stay on the 0 to 100 scale in both directions, so 100 here becomes 100 in
    /// Behaviour. Rolling resistance below is different: it is divided by 100.
    /// </summary>
    public static AlmaUiProperty<float> maxRetardLoaded = (100f, "Retard Max % Use Loaded (%)", "Controls the maximum use of retard capacity when travelling Loaded. Note: When Braking Distance is enabled, 100% of Retard will be used for the calculation. The resultant Retard % Use of Maximum");
    public static AlmaUiProperty<float> maxRetardEmpty = (100f, "Retard Max % Use Empty (%)", "Controls the maximum use of retard capacity when travelling Empty. Note: When Braking Distance is enabled, 100% of Retard will be used for the calculation. The resultant Retard % Use of Maximum");

    public static AlmaUiProperty<float> maxRimpullLoaded = (100f, "Rimpull Max % User Loaded (%)", "Controls the maximum use of rimpull capacity when travelling Loaded");
    public static AlmaUiProperty<float> maxRimpullEmpty = (100f, "Max use of Rimpull Empty (%)", "Controls the maximum use of rimpull capacity when travelling Empty");

    /// <summary>
    /// Also passed through as a percent. Per its description, the default of 100 leaves GVW at EVW
    /// plus the full nominal payload.
    /// </summary>
    public static AlmaUiProperty<float> payloadCapacity = (100f, "Payload % of Nominal", "Adjusts the payload such that GVW = EVW + Nominal * <factor>%. Note: EVW remains constant, and so this parameter only affects GVW i.e. when travelling Loaded");


    #region Traction Limits
    /// <summary>
    /// Traction switches and friction coefficients map onto PropertiesCore.Limits. Loaded defaults
    /// to 0.35 and empty to 0.25.
    /// </summary>
    public static AlmaUiProperty<bool> LateralTractionLimits = (true, "Lateral Traction Limits (i.e. corner)", "Applies the Loaded/Empty traction coefficient to limit lateral acceleration. This is based on the static weight of the truck and the radius of curvature at the apex of the oncomming corner");
    public static AlmaUiProperty<bool> LinearTractionLimits = (true, "Linear Traction Acc/Dec Limits (i.e. fwd/back)", "Applies the Loaded/Empty traction coefficient to limit forward/acceleration and braking/decleration based on the static weight of the truck and given rimpull/retard force. Note: The lower all linear acceleration limits will prevail\"");
    public static AlmaUiProperty<float> FrictionCoeffLoaded = (0.350f, "Co-eff. Friction Loaded", "Coefficient of Traction/Friction when travelling Loaded. This is used in conjunction with enabled Linear (forward) and Lateral (i.e. corner) acceleration limits");
    public static AlmaUiProperty<float> FrictionCoeffEmpty = (0.250f, "Co-eff. Friction Empty", "Coefficient of Traction/Friction when travelling Empty. This is used in conjunction with enabled Linear (forward) and Lateral (i.e. corner) acceleration limits");
    #endregion

    #region Behaviour Limits
    /// <summary>
    /// These behavioural limits in kph/s are copied as they are, without the 3.6 factor that the
    /// mechanical braking speed below receives.
    /// </summary>
    public static AlmaUiProperty<bool> BehaviourTractionLimits = (true, "Enable Behaviour Acceleration limits", "Applies an upper limit tp the linear acceleration and decleration to mimic operator behaviour. Note: The lower all linear acceleration limits will prevail");
    public static AlmaUiProperty<float> maxAccelLoaded = (1.50f, "Loaded Accel. Limit (kph/s)", "Limits the linear acceleration when travelling Loaded under Propulsion/Rimpull");
    public static AlmaUiProperty<float> maxAccelEmpty = (1.50f, "Empty Accel. Limit (kph/s)", "Limits the linear acceleration when travelling Empty under Propulsion/Rimpull");
    public static AlmaUiProperty<float> maxDecelLoaded = (1.50f, "Loaded Decel. Limit (kph/s)", "Limits the linear deceleration when travelling Loaded under Braking/Retard");
    public static AlmaUiProperty<float> maxDecelEmpty = (1.50f, "Empty Accel. Limit (kph/s)", "Limits the deceleration when travelling Empty under Braking/Retard");
    #endregion

    #region Speed Thresholds
    /// <summary>
    /// Entered in kph but stored in Limits.MinMechanicalBrakingSpeed divided by 3.6. The getter and
    /// setter do the conversion.
    /// </summary>
    public static AlmaUiProperty<float> maxMechanicalBrakingSpeed = (5f, "Max mechanical braking speed (kph)", "Sets the speed threshold when mechanical braking can be applied (i.e. when electrical retard force approaches zero when speed approaches zero. This parameter effectively takes the highest Retard point from the input Table where the corresponding speeds are less than this value");
    /// <summary>
    /// Copied to and from Limits.MinSpeed unchanged in both directions, with no 3.6 factor.
    /// </summary>
    public static AlmaUiProperty<float> minSpeed = (0.01f, "Min non-zero speed (kph)", "Sets the speed limit if the calculate value <= 0 which may happen when invalid inputs are specified. This primarily prevents infinite 'loops' during simulations and allows graceful completion");
    #endregion

    #region Misc. Linehaul
    /// <summary>
    /// GlobalSpeedLimit goes to GlobalSpeedLimitKph unchanged. Rolling resistance and rounding
    /// digits are converted in GetPropertiesHaulnet and SetPropertiesHaulnet.
    /// </summary>
    public static AlmaUiProperty<float> GlobalSpeedLimit = (60f, "Maximum speed limit (kph)", "Sets the maximum speed limit, irrespective of rimpull/retard settings. All machines speed limits will not exceed this value");
    public static AlmaUiProperty<float> GlobalRollingResistance = (2f, "Default RR (% effective slope)", "The default rolling reistance for any segment whose RR value has not be specified explicitely");
    public static AlmaUiProperty<float> CsvRoundingDigits = (3f, "Precision X,Y,Z rounding digits", "The number of digits to round input CSV file's co-ordinates to");
    public static AlmaUiProperty<bool> PathFindingByDistance = (true, "(Experimental) Path finding by distance", "Disabling resorts to path finding by shortest travel time. Currently un-optimised...in testing");
    #endregion

    #region Categories
    /// <summary>
    /// Every setting mapped by the getters and setters appears in exactly one of the categories
    /// below.
    /// </summary>
    public static readonly AlmaUiPropertyCategory NetworkDefaults = new AlmaUiPropertyCategory()
    {
        Namexyz = "Network Defaults",
        PropertyValues = new AlmaUiProperty<float>[] { GlobalSpeedLimit, GlobalRollingResistance, CsvRoundingDigits },
        PropertyEnablers = new AlmaUiProperty<bool>[] { }
    };

    public static readonly AlmaUiPropertyCategory TractionLimits = new AlmaUiPropertyCategory()
    {
        Namexyz = "Traction Limits",
        PropertyValues = new AlmaUiProperty<float>[] { FrictionCoeffLoaded, FrictionCoeffEmpty },
        PropertyEnablers = new AlmaUiProperty<bool>[] { LateralTractionLimits, LinearTractionLimits }
    };

    public static readonly AlmaUiPropertyCategory SpeedThresholds = new AlmaUiPropertyCategory()
    {
        Namexyz = "Speed Thresholds",
        PropertyValues = new AlmaUiProperty<float>[] { maxMechanicalBrakingSpeed, minSpeed },
        PropertyEnablers = new AlmaUiProperty<bool>[] { }
    };

    public static readonly AlmaUiPropertyCategory SpeedBehaviours = new AlmaUiPropertyCategory()
    {
        Namexyz = "Acceleration Limits",
        PropertyValues = new AlmaUiProperty<float>[] { maxAccelLoaded, maxAccelEmpty, maxDecelLoaded, maxDecelEmpty },
        PropertyEnablers = new AlmaUiProperty<bool>[] { BehaviourTractionLimits }
    };

    public static readonly AlmaUiPropertyCategory PerformanceCapacity = new AlmaUiPropertyCategory()
    {
        Namexyz = "Max Use of Capacity",
        PropertyValues = new AlmaUiProperty<float>[] { maxRetardLoaded, maxRetardEmpty, maxRimpullLoaded, maxRimpullEmpty, payloadCapacity },
        PropertyEnablers = new AlmaUiProperty<bool>[] { }
    };

    public static readonly AlmaUiPropertyCategory BrakingDistance = new AlmaUiPropertyCategory()
    {
        Namexyz = "Safety Braking Distance",
        PropertyValues = new AlmaUiProperty<float>[] { brakingDistanceLoaded, brakingDistanceEmpty },
        PropertyEnablers = new AlmaUiProperty<bool>[] { }
    };

    /// <summary>
    /// This category has toggles only, so PropertyValues is an empty array.
    /// </summary>
    public static readonly AlmaUiPropertyCategory ThrottleTransition = new AlmaUiPropertyCategory()
    {
        Namexyz = "(Disabled) Throttle Transition Delay",
        PropertyValues = new AlmaUiProperty<float>[] {  },
        PropertyEnablers = new AlmaUiProperty<bool>[] { behaviourAccelTransOnEnable, behaviourAccelTransOffEnable, behaviourDecelTransOnEnable, behaviourDecelTransOffEnable }
    };
    #endregion

    /// <summary>
    /// Lists all seven categories. PerformanceCapacity is declared before BrakingDistance but
    /// listed after it.
    /// </summary>
    public static readonly AlmaUiPropertyCategory[] MainProperties = new AlmaUiPropertyCategory[]
    {
        NetworkDefaults,
        TractionLimits,
        SpeedThresholds,
        SpeedBehaviours,
        BrakingDistance,
        PerformanceCapacity,
        ThrottleTransition
    };


    /// <summary>
    /// Builds a PropertiesCore from the current UI values. Members not assigned below keep whatever
    /// PropertiesCore.Default supplies, and CoreProperties is neither consulted nor updated.
    /// </summary>
    public static PropertiesCore GetPropertiesCore()
    {
        var CurrentCoreSettings = PropertiesCore.Default;

        CurrentCoreSettings.Behaviour.BehaviourAccelTransitionOnEnabled = behaviourAccelTransOnEnable.Value;
        CurrentCoreSettings.Behaviour.BehaviourAccelTransitionOffEnabled = behaviourAccelTransOffEnable.Value;
        CurrentCoreSettings.Behaviour.BehaviourDecelTransitionOnEnabled = behaviourDecelTransOnEnable.Value;
        CurrentCoreSettings.Behaviour.BehaviourDecelTransitionOffEnabled = behaviourDecelTransOffEnable.Value;

        CurrentCoreSettings.Behaviour.DefaultBrakingDistanceLoaded = brakingDistanceLoaded.Value;
        CurrentCoreSettings.Behaviour.DefaultBrakingDistanceEmpty = brakingDistanceEmpty.Value;

        CurrentCoreSettings.Behaviour.DefaultMaxUseOfRetardLoaded = maxRetardLoaded.Value;
        CurrentCoreSettings.Behaviour.DefaultMaxUseOfRetardEmpty = maxRetardEmpty.Value;
        CurrentCoreSettings.Behaviour.DefaultMaxUseOfRimpullLoaded = maxRimpullLoaded.Value;
        CurrentCoreSettings.Behaviour.DefaultMaxUseOfRimpullEmpty = maxRimpullEmpty.Value;

        CurrentCoreSettings.Behaviour.DefaultMaxUseOfPayloadCapacity = payloadCapacity.Value;


        CurrentCoreSettings.Limits.LimitTractionToAllLateralAccelerations = LateralTractionLimits.Value;
        CurrentCoreSettings.Limits.LimitTractionToAllLinearAccelerations = LinearTractionLimits.Value;
        CurrentCoreSettings.Limits.CoefficientForFrictionLoaded = FrictionCoeffLoaded.Value;
        CurrentCoreSettings.Limits.CoefficientForFrictionEmpty = FrictionCoeffEmpty.Value;

        CurrentCoreSettings.Limits.EnabledPreferenceBehaviouralLinearAccelerations = BehaviourTractionLimits.Value;
        CurrentCoreSettings.Limits.MaxAccelLoaded = maxAccelLoaded.Value;
        CurrentCoreSettings.Limits.MaxAccelEmpty = maxAccelEmpty.Value;
        CurrentCoreSettings.Limits.MaxDecelLoaded = maxDecelLoaded.Value;
        CurrentCoreSettings.Limits.MaxDecelEmpty = maxDecelEmpty.Value;

        // Converts UI kph to m/s: the default 5 kph becomes 5 / 3.6 ≈ 1.389. The float is promoted
        // to double by the 3.6 literal.
        CurrentCoreSettings.Limits.MinMechanicalBrakingSpeed = (maxMechanicalBrakingSpeed.Value / 3.6);
        CurrentCoreSettings.Limits.MinSpeed = minSpeed.Value;

        return CurrentCoreSettings;
    }

    /// <summary>
    /// Copies every mapped member of prop into the UI fields, narrowing numbers to float, then
    /// keeps prop itself. A null prop throws at the first member access, before any field changes.
    /// </summary>
    public static void SetPropertiesCore(PropertiesCore prop)
    {
        behaviourAccelTransOnEnable.Value = prop.Behaviour.BehaviourAccelTransitionOnEnabled;
        behaviourAccelTransOffEnable.Value = prop.Behaviour.BehaviourAccelTransitionOffEnabled;
        behaviourDecelTransOnEnable.Value = prop.Behaviour.BehaviourDecelTransitionOnEnabled;
        behaviourDecelTransOffEnable.Value = prop.Behaviour.BehaviourDecelTransitionOffEnabled;

        brakingDistanceLoaded.Value = (float)prop.Behaviour.DefaultBrakingDistanceLoaded;
        brakingDistanceEmpty.Value = (float)prop.Behaviour.DefaultBrakingDistanceEmpty;

        maxRetardLoaded.Value = (float)prop.Behaviour.DefaultMaxUseOfRetardLoaded;
        maxRetardEmpty.Value = (float)prop.Behaviour.DefaultMaxUseOfRetardEmpty;

        maxRimpullLoaded.Value = (float)prop.Behaviour.DefaultMaxUseOfRimpullLoaded;
        maxRimpullEmpty.Value = (float)prop.Behaviour.DefaultMaxUseOfRimpullEmpty;

        payloadCapacity.Value = (float)prop.Behaviour.DefaultMaxUseOfPayloadCapacity;


        LateralTractionLimits.Value = prop.Limits.LimitTractionToAllLateralAccelerations;
        LinearTractionLimits.Value = prop.Limits.LimitTractionToAllLinearAccelerations;
        FrictionCoeffLoaded.Value = (float)prop.Limits.CoefficientForFrictionLoaded;
        FrictionCoeffEmpty.Value = (float)prop.Limits.CoefficientForFrictionEmpty;

        BehaviourTractionLimits.Value = prop.Limits.EnabledPreferenceBehaviouralLinearAccelerations;
        maxAccelLoaded.Value = (float)prop.Limits.MaxAccelLoaded;
        maxAccelEmpty.Value = (float)prop.Limits.MaxAccelEmpty;
        maxDecelLoaded.Value = (float)prop.Limits.MaxDecelLoaded;
        maxDecelEmpty.Value = (float)prop.Limits.MaxDecelEmpty;

        // The reverse conversion, rounded to two decimals: 1.3889 m/s gives 1.3889 × 3.6 =
        // 5.00004, which is stored as 5. A kph value with more than two decimals does not survive
        // a get/set round trip exactly.
        maxMechanicalBrakingSpeed.Value = (float)Math.Round(prop.Limits.MinMechanicalBrakingSpeed * 3.6, 2);
        minSpeed.Value = (float)prop.Limits.MinSpeed;


        // Assigned only after all the copies, so an exception partway through would leave some UI
        // fields updated while CoreProperties keeps its old object.
        CoreProperties = prop;
    }

    /// <summary>
    /// Builds a PropertiesHaulnet from Default plus the three network settings, without touching
    /// NetProperties.
    /// </summary>
    public static PropertiesHaulnet GetPropertiesHaulnet()
    {
        var CurrentHaulnetSettings = PropertiesHaulnet.Default;

        CurrentHaulnetSettings.Global.GlobalSpeedLimitKph = GlobalSpeedLimit.Value;
        // Converts percent to fraction: the default 2 becomes 0.02.
        CurrentHaulnetSettings.Global.GlobalRollingResistance = GlobalRollingResistance.Value / 100f;
        // Rounds the float digit count to an int using Math.Round's default round-half-to-even
        // rule, so 3.4 gives 3, 3.6 gives 4 and 2.5 gives 2.
        CurrentHaulnetSettings.Points.RoundDigits = (int)Math.Round(CsvRoundingDigits.Value, 0);

        return CurrentHaulnetSettings;
    }

    public static void SetPropertiesHaulnet(PropertiesHaulnet prop)
    {
        GlobalSpeedLimit.Value = (float)prop.Global.GlobalSpeedLimitKph;
        // Converts the fraction back to percent: 0.02 gives 2.
        GlobalRollingResistance.Value = (float)prop.Global.GlobalRollingResistance * 100f;
        // The int digit count widens to float implicitly, so no cast is needed here.
        CsvRoundingDigits.Value = prop.Points.RoundDigits;

        // Assigned after the copies, as in SetPropertiesCore.
        NetProperties = prop;
    }
}
