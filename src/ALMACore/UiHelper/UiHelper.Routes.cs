using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.Core.DataTypes;
using ALMACore.Equipment;
using ALMACore.HaulNet.Optimiser;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace ALMACore.UiHelper
{
    /// <summary>
    /// Routes over the live network and their travel times. A trip of a batch is a loaded route from
    /// its source to its destination and an empty route back. A segment carrying a restriction flag
    /// that is among the trip's flags is closed to the legs the flag's type names (Empty, Loaded or
    /// Both; FullAccess closes nothing). A route is chosen by distance, or by the time of each
    /// segment at its top speed; then the truck drives it in steps, from rest to a stop at its end,
    /// under the engine settings (PropertiesCore) and the truck's tables.
    /// </summary>
    public partial class UiHelper
    {
        /// <summary>
        /// Whether each trip of the batch has a loaded route and an empty route, in batch order.
        /// </summary>
        public Task<UiResponse> UIHelper_Net_Batch_HasAlmaPathAsync(List<(bool, bool)> output, List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> batch,
            AlmaNet.PathFindingCostFunction costFunction, Truck truck, OperatorBehaviour behaviour, ALMAProgressHelper progress, Logger log)
        {
            return RunRouteBatch(batch, costFunction, truck, progress, (loaded, empty) => output.Add((loaded != null, empty != null)));
        }

        /// <summary>
        /// The segment times of each trip's loaded and empty route, in batch order; no times where a
        /// route is missing.
        /// </summary>
        public Task<UiResponse> UIHelper_Net_Batch_GetAlmaTravelTimeSummaryAsync(List<(CycleActivity, CycleActivity)> output, List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> batch,
            AlmaNet.PathFindingCostFunction costFunction, Truck truck, OperatorBehaviour behaviour, ALMAProgressHelper progress, Logger log)
        {
            CycleActivity Activity(Route route) => new CycleActivity(new TimeSeries(route == null ? new double[0] : route.Legs.SelectMany(l => l.Time.Times).ToArray()));
            return RunRouteBatch(batch, costFunction, truck, progress, (loaded, empty) => output.Add((Activity(loaded), Activity(empty))));
        }

        /// <summary>
        /// For each trip, in batch order: the segments of the loaded and of the empty route as driven,
        /// and the points of each route; empty lists where a route is missing.
        /// </summary>
        public Task<UiResponse> UIHelper_Net_Batch_GetAlmaTravelTimeDetailAsync(List<(List<SpeedTime>, List<SpeedTime>, List<AlmaPoint>, List<AlmaPoint>)> output, List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> batch,
            AlmaNet.PathFindingCostFunction costFunction, Truck truck, OperatorBehaviour behaviour, ALMAProgressHelper progress, Logger log)
        {
            return RunRouteBatch(batch, costFunction, truck, progress, (loaded, empty) => output.Add((
                loaded?.Legs ?? new List<SpeedTime>(), empty?.Legs ?? new List<SpeedTime>(),
                loaded?.Points ?? new List<AlmaPoint>(), empty?.Points ?? new List<AlmaPoint>())));
        }

        /// <summary>
        /// A route: its points from start to end and the steps the truck drives it in.
        /// </summary>
        private class Route
        {
            public List<AlmaPoint> Points = new List<AlmaPoint>();
            public List<SpeedTime> Legs = new List<SpeedTime>();
        }

        private Task<UiResponse> RunRouteBatch(List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> batch, AlmaNet.PathFindingCostFunction costFunction,
            Truck truck, ALMAProgressHelper progress, Action<Route, Route> add)
        {
            return Task.Run(() =>
            {
                var net = almaNet;
                if (net == null)
                    return NoNetwork();
                if (truck == null)
                    return Failed("No truck is given", progress);

                batch = batch ?? new List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)>();
                int found = 0;
                for (int i = 0; i < batch.Count; i++)
                {
                    var (source, destination, flags) = batch[i];
                    var loaded = Drive(net, FindRoute(net, source?.Point, destination?.Point, flags, true, costFunction, truck), truck, true);
                    var empty = Drive(net, FindRoute(net, destination?.Point, source?.Point, flags, false, costFunction, truck), truck, false);
                    if (loaded != null && empty != null)
                        found++;
                    add(loaded, empty);
                    progress?.Report((i + 1) * 100 / batch.Count, ALMAProgressType.Percent);
                }
                progress?.Report(100, ALMAProgressType.Success);
                return UiResponse.Success($"{found} of {batch.Count} trips have a loaded and an empty route");
            });
        }

        /// <summary>
        /// The cheapest route from start to end for the leg, by distance or by the time of each
        /// segment at its top speed; null when there is none. The search runs over arrivals
        /// (previous point, point), since the speed into a segment depends on the turn into it.
        /// </summary>
        private Route FindRoute(AlmaNet net, AlmaPoint start, AlmaPoint end, HaulSegmentFlagList flags, bool loaded, AlmaNet.PathFindingCostFunction costFunction, Truck truck)
        {
            if (start == null || end == null)
                return null;
            var first = ((AlmaPoint)null, start);
            var best = new Dictionary<(AlmaPoint, AlmaPoint), double> { [first] = 0 };
            var parent = new Dictionary<(AlmaPoint, AlmaPoint), (AlmaPoint, AlmaPoint)>();
            var open = new SortedSet<(double cost, long order, (AlmaPoint previous, AlmaPoint at) state)>(
                Comparer<(double cost, long order, (AlmaPoint, AlmaPoint) state)>.Create((x, y) => x.cost != y.cost ? x.cost.CompareTo(y.cost) : x.order.CompareTo(y.order)));
            long order = 0;
            open.Add((0, order++, first));

            while (open.Count > 0)
            {
                var current = open.Min;
                open.Remove(current);
                if (current.cost > best[current.state])
                    continue;
                var (previous, at) = current.state;
                if (at.Equals(end))
                    return BuildRoute(current.state, parent);

                foreach (var next in net.GetConnectedPoints(at))
                {
                    var segment = net.GetSegment(at, next);
                    if (IsClosed(segment, flags, loaded))
                        continue;
                    double step;
                    if (costFunction == AlmaNet.PathFindingCostFunction.Distance)
                    {
                        AlmaString.ComputeSlopeAndDistances(at, next, out _, out step);
                    }
                    else
                    {
                        var stretch = Measure(segment, at, next, truck, loaded);
                        step = stretch.Distance / Math.Max(previous == null ? stretch.Cap : Math.Min(stretch.Cap, TurnSpeed(previous, at, next, truck, loaded)), MinSpeed);
                    }
                    var state = (at, next);
                    double cost = current.cost + step;
                    if (best.TryGetValue(state, out double known) && known <= cost)
                        continue;
                    best[state] = cost;
                    parent[state] = current.state;
                    open.Add((cost, order++, state));
                }
            }
            return null;
        }

        private static Route BuildRoute((AlmaPoint, AlmaPoint) last, Dictionary<(AlmaPoint, AlmaPoint), (AlmaPoint, AlmaPoint)> parent)
        {
            var route = new Route();
            var state = last;
            while (parent.TryGetValue(state, out var link))
            {
                route.Points.Add(state.Item2);
                state = link;
            }
            route.Points.Add(state.Item2);
            route.Points.Reverse();
            return route;
        }

        /// <summary>
        /// Whether one of the segment's flags is among the trip's flags (by name, ignoring case) and
        /// its type closes the segment to this leg.
        /// </summary>
        private static bool IsClosed(AlmaNet.AlmaSegment segment, HaulSegmentFlagList tripFlags, bool loaded)
        {
            if (tripFlags == null)
                return false;
            var leg = loaded ? HaulSegmentGeneralAccessFlagType.Loaded : HaulSegmentGeneralAccessFlagType.Empty;
            return segment.Flags.Any(f => (f.FlagType == leg || f.FlagType == HaulSegmentGeneralAccessFlagType.Both) && tripFlags.HasFlag(f.FlagName));
        }

        private const double Gravity = 9.81;

        /// <summary>Metres: the longest step a segment is driven in.</summary>
        private const double StepLength = 10;

        /// <summary>m/s: what a computed speed at or under 0 becomes (the setting is in kph).</summary>
        private double MinSpeed => coreProperties.Limits.MinSpeed / 3.6;

        /// <summary>
        /// One segment of a route as the truck meets it: its length, the truck's mass, the force
        /// (kg) of grade plus rolling resistance, the curves and their usable shares, the traction
        /// limit (kg) and the top speed (m/s).
        /// </summary>
        private class Stretch
        {
            public AlmaPoint From;
            public double Distance, Mass, Resistance, RimpullShare, RetardShare, Traction, Cap;
            public RimpullTable Rimpull, Retard;
        }

        /// <summary>
        /// The segment from 'from' to 'to'. Loaded, the mass is the empty weight plus the nominal
        /// payload times the payload setting. Its top speed is the lowest of the global speed limit,
        /// the speed for the grade, the speed at which the usable rimpull (uphill or on the flat) or
        /// retard (downhill) holds the resistance, and the speed from which 100 % retard stops the
        /// truck within the braking distance.
        /// </summary>
        private Stretch Measure(AlmaNet.AlmaSegment segment, AlmaPoint from, AlmaPoint to, Truck truck, bool loaded)
        {
            AlmaString.ComputeSlopeAndDistances(from, to, out double grade, out double distance);
            var cache = truck.GetCache(HaulSegmentPropulsionOption.GetDefault(segment.RoadType));
            var behaviour = coreProperties.Behaviour;
            var limits = coreProperties.Limits;
            var s = new Stretch
            {
                From = from, Distance = distance, Rimpull = cache.Rimpull, Retard = cache.Retard,
                Mass = truck.getMass(false) + (loaded ? truck.Payload * behaviour.DefaultMaxUseOfPayloadCapacity / 100.0 : 0),
                RimpullShare = (loaded ? behaviour.DefaultMaxUseOfRimpullLoaded : behaviour.DefaultMaxUseOfRimpullEmpty) / 100.0,
                RetardShare = (loaded ? behaviour.DefaultMaxUseOfRetardLoaded : behaviour.DefaultMaxUseOfRetardEmpty) / 100.0
            };
            s.Resistance = s.Mass * (grade + (segment.RollingResistance ?? netProperties.Global.GlobalRollingResistance));
            s.Traction = limits.LimitTractionToAllLinearAccelerations ? (loaded ? limits.CoefficientForFrictionLoaded : limits.CoefficientForFrictionEmpty) * s.Mass : double.PositiveInfinity;

            double cap = Limit(netProperties.Global.GlobalSpeedLimitKph / 3.6, truck.GetSpeedByGrade(loaded)?.interpolateSpeed(grade));
            var curve = s.Resistance >= 0 ? s.Rimpull : s.Retard;
            double share = s.Resistance >= 0 ? s.RimpullShare : s.RetardShare;
            cap = curve == null || Math.Abs(s.Resistance) > s.Traction ? 0 : Math.Min(cap, curve.GetSpeedForForce(Math.Abs(s.Resistance), share));
            s.Cap = BrakingSpeed(s, loaded ? behaviour.DefaultBrakingDistanceLoaded : behaviour.DefaultBrakingDistanceEmpty, cap);
            return s;
        }

        /// <summary>
        /// The highest speed (m/s) up to cap from which 100 % of the retard curve stops the truck on
        /// the segment within the distance.
        /// </summary>
        private double BrakingSpeed(Stretch s, double distance, double cap)
        {
            if (s.Retard == null)
                return 0;
            const double dv = 0.05;
            double travelled = 0;
            for (double v = 0; v < cap; v += dv)
            {
                double decel = Gravity * (Force(s.Retard, v + dv / 2) + s.Resistance) / s.Mass;
                if (decel <= 0)
                    return v;
                travelled += (v + dv / 2) * dv / decel;
                if (travelled > distance)
                    return v;
            }
            return cap;
        }

        /// <summary>
        /// The highest speed (m/s) at the joint 'at' coming from previous and going on to next: the
        /// speed for the deflection and, with lateral traction limits, √(friction × g × radius),
        /// the radius being that of the circle through the three points in plan.
        /// </summary>
        private double TurnSpeed(AlmaPoint previous, AlmaPoint at, AlmaPoint next, Truck truck, bool loaded)
        {
            double angle = DeflectionAngle(previous, at, next);
            double speed = Limit(double.PositiveInfinity, truck.GetSpeedByDeflection(loaded)?.interpolateSpeed(angle));
            var limits = coreProperties.Limits;
            if (!limits.LimitTractionToAllLateralAccelerations)
                return speed;
            double a = Math.Sqrt(Square(at.X - previous.X) + Square(at.Y - previous.Y));
            double b = Math.Sqrt(Square(next.X - at.X) + Square(next.Y - at.Y));
            double c = Math.Sqrt(Square(next.X - previous.X) + Square(next.Y - previous.Y));
            double cross = Math.Abs((at.X - previous.X) * (next.Y - at.Y) - (at.Y - previous.Y) * (next.X - at.X));
            double radius = cross > 1e-9 ? a * b * c / (2 * cross) : (angle > 90 ? 0 : double.PositiveInfinity);
            return Math.Min(speed, Math.Sqrt((loaded ? limits.CoefficientForFrictionLoaded : limits.CoefficientForFrictionEmpty) * Gravity * radius));
        }

        private static double Square(double x) => x * x;

        /// <summary>
        /// The steps of the route from rest at its start to a stop at its end: each segment in steps
        /// of at most StepLength, each step ending at the highest speed the truck reaches with the
        /// usable rimpull (at most the traction and acceleration limits) and can still slow down
        /// from, with the usable retard (at most the traction and deceleration limits), in time for
        /// every lower limit ahead: a segment's top speed, a turn, the stop.
        /// </summary>
        private Route Drive(AlmaNet net, Route route, Truck truck, bool loaded)
        {
            if (route == null)
                return null;
            var limits = coreProperties.Limits;
            bool limitAccelerations = limits.EnabledPreferenceBehaviouralLinearAccelerations;
            double maxAccel = limitAccelerations ? (loaded ? limits.MaxAccelLoaded : limits.MaxAccelEmpty) / 3.6 : double.PositiveInfinity;
            double maxDecel = limitAccelerations ? (loaded ? limits.MaxDecelLoaded : limits.MaxDecelEmpty) / 3.6 : double.PositiveInfinity;

            // the steps' segments and lengths, and the highest speed at each step's end
            var steps = new List<(Stretch s, double length)>();
            var top = new List<double>();
            var p = route.Points;
            for (int i = 0; i + 1 < p.Count; i++)
            {
                var s = Measure(net.GetSegment(p[i], p[i + 1]), p[i], p[i + 1], truck, loaded);
                int n = Math.Max(1, (int)Math.Ceiling(s.Distance / StepLength));
                if (i > 0)
                    top[top.Count - 1] = Math.Min(Math.Min(top[top.Count - 1], s.Cap), TurnSpeed(p[i - 1], p[i], p[i + 1], truck, loaded));
                for (int k = 0; k < n; k++)
                {
                    steps.Add((s, s.Distance / n));
                    top.Add(s.Cap);
                }
            }
            if (steps.Count == 0)
                return route;
            top[top.Count - 1] = 0;

            // backwards: the speed at each step's end from which the truck can still slow in time
            for (int j = steps.Count - 2; j >= 0; j--)
            {
                var (s, length) = steps[j + 1];
                double decel = Math.Min(maxDecel, Gravity * (Math.Min(Force(s.Retard, top[j + 1]) * s.RetardShare, s.Traction) + s.Resistance) / s.Mass);
                top[j] = Math.Min(top[j], Math.Sqrt(Square(top[j + 1]) + 2 * Math.Max(0, decel) * length));
            }

            // forwards from rest
            double speed = 0;
            for (int j = 0; j < steps.Count; j++)
            {
                var (s, length) = steps[j];
                double accel = Math.Min(maxAccel, Gravity * (Math.Min(Force(s.Rimpull, speed) * s.RimpullShare, s.Traction) - s.Resistance) / s.Mass);
                double end = Math.Min(Math.Sqrt(Math.Max(0, Square(speed) + 2 * accel * length)), top[j]);
                if (end <= 0 && j + 1 < steps.Count)
                    end = MinSpeed;
                route.Legs.Add(Step(s, length, speed, end));
                speed = end;
            }
            return route;
        }

        /// <summary>
        /// A step from speed v0 to v1 over the length: its time, and the force (kg) it takes, over
        /// the force the whole rimpull (propulsion) or retard (braking) curve gives at its mean speed.
        /// </summary>
        private SpeedTime Step(Stretch s, double length, double v0, double v1)
        {
            double time = v0 + v1 > 0 ? 2 * length / (v0 + v1) : length / MinSpeed;
            double force = s.Mass * (Square(v1) - Square(v0)) / (2 * length * Gravity) + s.Resistance;
            bool propulsion = force >= 0;
            double available = Force(propulsion ? s.Rimpull : s.Retard, (v0 + v1) / 2);
            double load = available > 0 ? Math.Min(1, Math.Abs(force) / available) : 1;
            var loadFactors = new SpeedTime.LoadFactors(new[] { propulsion ? load : 0 }, new[] { propulsion ? 0 : load });
            return new SpeedTime(s.From, length, new TimeSeries(time), new SpeedTime.SpeedState(propulsion, loadFactors, new SpeedTime.SpeedValues(v1)));
        }

        private static double Limit(double speed, double? limit)
        {
            return limit.HasValue && !double.IsNaN(limit.Value) ? Math.Min(speed, limit.Value) : speed;
        }

        /// <summary>
        /// The force (kg) the whole curve gives at the speed (m/s); 0 without a curve. Under the
        /// maximum mechanical braking speed a retard curve gives its highest point below that speed.
        /// </summary>
        private double Force(RimpullTable curve, double speed)
        {
            if (curve == null)
                return 0;
            double mechanical = coreProperties.Limits.MinMechanicalBrakingSpeed * 3.6;
            var below = curve.GetSpeedForcePoints().Where(p => p.Speed < mechanical);
            if (curve.IsRetard && speed * 3.6 < mechanical && below.Any())
                return below.Max(p => p.Force);
            return curve.GetForceForSpeed(speed);
        }

        /// <summary>
        /// The change of heading in plan at the joint, in degrees: 0 straight on, 180 a turn back.
        /// </summary>
        private static double DeflectionAngle(AlmaPoint previous, AlmaPoint joint, AlmaPoint next)
        {
            double ax = joint.X - previous.X, ay = joint.Y - previous.Y;
            double bx = next.X - joint.X, by = next.Y - joint.Y;
            double la = Math.Sqrt(ax * ax + ay * ay), lb = Math.Sqrt(bx * bx + by * by);
            if (la == 0 || lb == 0)
                return 0;
            double cos = Math.Max(-1, Math.Min(1, (ax * bx + ay * by) / (la * lb)));
            return Math.Acos(cos) * 180 / Math.PI;
        }
    }
}
