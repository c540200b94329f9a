using System;
using System.Collections.Generic;

namespace ALMACore.Equipment
{
    /// <summary>
    /// Piecewise linear interpolation over points sorted by key. Beyond the first or last key the
    /// value of that end point holds.
    /// </summary>
    internal static class Interpolation
    {
        public static double Linear<T>(IReadOnlyList<T> sorted, Func<T, double> key, Func<T, double> value, double x)
        {
            int n = sorted.Count;
            if (n == 0)
                return double.NaN;
            if (x <= key(sorted[0]))
                return value(sorted[0]);
            for (int i = 1; i < n; i++)
            {
                double k1 = key(sorted[i]);
                if (x <= k1)
                {
                    double k0 = key(sorted[i - 1]);
                    double v0 = value(sorted[i - 1]);
                    double v1 = value(sorted[i]);
                    return k1 > k0 ? v0 + (v1 - v0) * (x - k0) / (k1 - k0) : v1;
                }
            }
            return value(sorted[n - 1]);
        }
    }
}
