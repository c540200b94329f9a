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
    /// Both; FullAccess closes nothing). On a segment the truck is driven at a steady speed: the
    /// lowest of the global speed limit, its speed for the grade, its speed for the deflection at the
    /// joint with the previous segment, and the speed its rimpull (uphill or on the flat) or retard
    /// (downhill) curve gives for the force of grade plus rolling resistance at its mass.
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
        /// A route: its points from start to end and how each segment between them is driven.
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
                    var loaded = FindRoute(net, source?.Point, destination?.Point, flags, true, costFunction, truck);
                    var empty = FindRoute(net, destination?.Point, source?.Point, flags, false, costFunction, truck);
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
        /// The cheapest route from start to end for the leg, by distance or by travel time; null when
        /// there is none. The search runs over arrivals (previous point, point), since the time of a
        /// segment depends on the turn into it.
        /// </summary>
        private Route FindRoute(AlmaNet net, AlmaPoint start, AlmaPoint end, HaulSegmentFlagList flags, bool loaded, AlmaNet.PathFindingCostFunction costFunction, Truck truck)
        {
            if (start == null || end == null)
                return null;
            var first = ((AlmaPoint)null, start);
            var best = new Dictionary<(AlmaPoint, AlmaPoint), double> { [first] = 0 };
            var parent = new Dictionary<(AlmaPoint, AlmaPoint), ((AlmaPoint, AlmaPoint) state, SpeedTime leg)>();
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
                    var leg = DriveSegment(segment, previous, at, next, truck, loaded);
                    double step = costFunction == AlmaNet.PathFindingCostFunction.Distance ? leg.Distance : leg.Time.Times[0];
                    if (double.IsInfinity(step))
                        continue;
                    var state = (at, next);
                    double cost = current.cost + step;
                    if (best.TryGetValue(state, out double known) && known <= cost)
                        continue;
                    best[state] = cost;
                    parent[state] = (current.state, leg);
                    open.Add((cost, order++, state));
                }
            }
            return null;
        }

        private static Route BuildRoute((AlmaPoint, AlmaPoint) last, Dictionary<(AlmaPoint, AlmaPoint), ((AlmaPoint, AlmaPoint) state, SpeedTime leg)> parent)
        {
            var route = new Route();
            var state = last;
            while (parent.TryGetValue(state, out var link))
            {
                route.Points.Add(state.Item2);
                route.Legs.Add(link.leg);
                state = link.state;
            }
            route.Points.Add(state.Item2);
            route.Points.Reverse();
            route.Legs.Reverse();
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

        /// <summary>
        /// How the truck drives from 'from' to 'to', coming from previous (null at the start of a
        /// route): the steady speed, the time (infinite when the truck cannot drive it) and the share
        /// of the curve used. Forces are in kg, as the curves give them.
        /// </summary>
        private SpeedTime DriveSegment(AlmaNet.AlmaSegment segment, AlmaPoint previous, AlmaPoint from, AlmaPoint to, Truck truck, bool loaded)
        {
            AlmaString.ComputeSlopeAndDistances(from, to, out double grade, out double distance);
            double speed = Limit(netProperties.Global.GlobalSpeedLimitKph / 3.6, truck.GetSpeedByGrade(loaded)?.interpolateSpeed(grade));
            if (previous != null)
                speed = Limit(speed, truck.GetSpeedByDeflection(loaded)?.interpolateSpeed(DeflectionAngle(previous, from, to)));

            double force = truck.getMass(loaded) * (grade + segment.RollingResistance);
            bool propulsion = force >= 0;
            var cache = truck.GetCache(HaulSegmentPropulsionOption.GetDefault(segment.RoadType));
            var curve = propulsion ? cache.Rimpull : cache.Retard;
            var behaviour = coreProperties.Behaviour;
            double share = (propulsion
                ? (loaded ? behaviour.DefaultMaxUseOfRimpullLoaded : behaviour.DefaultMaxUseOfRimpullEmpty)
                : (loaded ? behaviour.DefaultMaxUseOfRetardLoaded : behaviour.DefaultMaxUseOfRetardEmpty)) / 100.0;
            speed = curve == null ? 0 : Limit(speed, curve.GetSpeedForForce(Math.Abs(force), share));
            double load = curve == null ? 1 : LoadFactor(curve, Math.Abs(force), speed);

            double time = speed > 0 ? distance / speed : double.PositiveInfinity;
            var loadFactors = new SpeedTime.LoadFactors(new[] { propulsion ? load : 0 }, new[] { propulsion ? 0 : load });
            return new SpeedTime(from, distance, new TimeSeries(time), new SpeedTime.SpeedState(propulsion, loadFactors, new SpeedTime.SpeedValues(speed)));
        }

        private static double Limit(double speed, double? limit)
        {
            return limit.HasValue && !double.IsNaN(limit.Value) ? Math.Min(speed, limit.Value) : speed;
        }

        /// <summary>
        /// The force asked for over the force the whole curve gives at the speed, at most 1.
        /// </summary>
        private static double LoadFactor(RimpullTable curve, double force, double speed)
        {
            var points = curve.GetSpeedForcePoints().OrderBy(p => p.Speed).ThenByDescending(p => p.Force).ToArray();
            double available = Interpolation.Linear(points, p => p.Speed, p => p.Force, speed * 3.6);
            return available > 0 ? Math.Min(1, force / available) : 1;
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
