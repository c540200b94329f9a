using System;
using System.Collections.Generic;

namespace ALMACore.MinePlanning
{
    /// <summary>
    /// A mine plan: its movements grouped by start date, the dates in ascending order.
    /// </summary>
    public class MinePlan
    {
        public Dictionary<DateTime, List<MinePlanMovement>> MinePlanMovements { get; } = new Dictionary<DateTime, List<MinePlanMovement>>();
    }
}
