/*
 * Holds plain value settings in two nested structs, so copying a PropertiesCore copies every
 * setting and the copies stay independent. Default builds a new instance on each read, so changing
 * one result never affects another. Fields that Default does not set, such as the four transition
 * switches, start at false or 0. In the defaults, MinMechanicalBrakingSpeed of 5 / 3.6 is 5 kph
 * expressed in metres per second, about 1.389.
 */
namespace ALMACore.Parameters
{
    /// <summary>
    /// The settings of the travel time engine: operator behaviour and traction limits.
    /// </summary>
    public struct PropertiesCore
    {
        /// <summary>
        /// Settings of how the operator drives; loaded and empty variants sit side by side.
        /// </summary>
        public struct BehaviourProperties
        {
            /// <summary>
            /// Default leaves all four transition switches false, so each one is off until it is
            /// set.
            /// </summary>
            public bool BehaviourAccelTransitionOnEnabled;
            public bool BehaviourAccelTransitionOffEnabled;
            public bool BehaviourDecelTransitionOnEnabled;
            public bool BehaviourDecelTransitionOffEnabled;
            /// <summary>In metres.</summary>
            public double DefaultBrakingDistanceLoaded;
            public double DefaultBrakingDistanceEmpty;
            /// <summary>In percent of the retard curve.</summary>
            public double DefaultMaxUseOfRetardLoaded;
            /// <summary>
            /// In Default, every percentage is 100, which means full use of the curve or of the
            /// payload.
            /// </summary>
            public double DefaultMaxUseOfRetardEmpty;
            /// <summary>In percent of the rimpull curve.</summary>
            public double DefaultMaxUseOfRimpullLoaded;
            public double DefaultMaxUseOfRimpullEmpty;
            /// <summary>In percent of the nominal payload.</summary>
            public double DefaultMaxUseOfPayloadCapacity;
        }

        /// <summary>
        /// Traction and acceleration limits. Default sets the friction coefficient to 0.35 loaded
        /// and 0.25 empty.
        /// </summary>
        public struct LimitsProperties
        {
            public bool LimitTractionToAllLateralAccelerations;
            public bool LimitTractionToAllLinearAccelerations;
            public double CoefficientForFrictionLoaded;
            public double CoefficientForFrictionEmpty;
            public bool EnabledPreferenceBehaviouralLinearAccelerations;
            /// <summary>In kph per second.</summary>
            public double MaxAccelLoaded;
            public double MaxAccelEmpty;
            public double MaxDecelLoaded;
            public double MaxDecelEmpty;
            /// <summary>In metres per second.</summary>
            public double MinMechanicalBrakingSpeed;
            /// <summary>In kph.</summary>
            public double MinSpeed;
        }

        /// <summary>
        /// These are struct fields: a change made through a variable, as in
        /// settings.Limits.MinSpeed = 1, sticks. Assigning through PropertiesCore.Default directly
        /// does not compile, because Default returns a value.
        /// </summary>
        public BehaviourProperties Behaviour;
        public LimitsProperties Limits;

        /// <summary>
        /// The default settings, a fresh copy on each read.
        /// </summary>
        public static PropertiesCore Default => new PropertiesCore
        {
            Behaviour = new BehaviourProperties
            {
                DefaultBrakingDistanceLoaded = 200,
                DefaultBrakingDistanceEmpty = 200,
                DefaultMaxUseOfRetardLoaded = 100,
                DefaultMaxUseOfRetardEmpty = 100,
                DefaultMaxUseOfRimpullLoaded = 100,
                DefaultMaxUseOfRimpullEmpty = 100,
                DefaultMaxUseOfPayloadCapacity = 100
            },
            Limits = new LimitsProperties
            {
                LimitTractionToAllLateralAccelerations = true,
                LimitTractionToAllLinearAccelerations = true,
                CoefficientForFrictionLoaded = 0.35,
                CoefficientForFrictionEmpty = 0.25,
                EnabledPreferenceBehaviouralLinearAccelerations = true,
                MaxAccelLoaded = 1.5,
                MaxAccelEmpty = 1.5,
                MaxDecelLoaded = 1.5,
                MaxDecelEmpty = 1.5,
                MinMechanicalBrakingSpeed = 5 / 3.6,
                MinSpeed = 0.01
            }
        };
    }
}
