using ALMACore.UiHelper;
using Newtonsoft.Json;

namespace ALMACore.Equipment
{
    /// <summary>
    /// A truck's weights in kg on its front and rear axles, empty and loaded.
    /// </summary>
    public class EquipmentWeight : IValidator
    {
        public AxleWeight FrontAxle { get; }
        public AxleWeight RearAxle { get; }

        public EquipmentWeight(double frontEmpty, double rearEmpty, double frontLoaded, double rearLoaded)
            : this(new AxleWeight(frontEmpty, frontLoaded), new AxleWeight(rearEmpty, rearLoaded))
        {
        }

        [JsonConstructor]
        private EquipmentWeight(AxleWeight frontAxle, AxleWeight rearAxle)
        {
            FrontAxle = frontAxle;
            RearAxle = rearAxle;
        }

        /// <summary>
        /// A new weight each time: 160 t empty, 380 t loaded.
        /// </summary>
        public static EquipmentWeight Default => new EquipmentWeight(55_000, 105_000, 125_000, 255_000);

        /// <summary>Empty vehicle weight, kg.</summary>
        [JsonIgnore]
        public double Empty => FrontAxle.Empty + RearAxle.Empty;

        /// <summary>Gross vehicle weight, kg.</summary>
        [JsonIgnore]
        public double Loaded => FrontAxle.Loaded + RearAxle.Loaded;

        [JsonIgnore]
        public double Payload => Loaded - Empty;

        /// <summary>
        /// Refuses an axle weight that is not above zero and a loaded weight that is not above the
        /// empty one.
        /// </summary>
        public (bool valid, string message) IsValid()
        {
            if (!(FrontAxle.Empty > 0 && RearAxle.Empty > 0 && FrontAxle.Loaded > 0 && RearAxle.Loaded > 0))
                return (false, "Every axle weight must be above zero");
            if (!(Payload > 0))
                return (false, "The loaded weight must be above the empty weight");
            return (true, "All good");
        }
    }
}
