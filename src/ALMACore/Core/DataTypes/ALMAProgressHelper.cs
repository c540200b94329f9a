/*
 * Forms a tree of progress reporters in which only the root talks to the IProgress sink. A child
 * clamps and stores its own percent, then makes its parent recompute a weighted average over all
 * of its children. That average climbs the same way until the root reports it. The stage text and
 * report type given by the reporting child travel up unchanged.
 */
using System;
using System.Collections.Generic;

namespace ALMACore.Core.DataTypes
{
    /// <summary>
    /// Reports the progress of one task. A child's progress is weighted into its parent's, so a
    /// task split into parts reports one overall percentage.
    /// </summary>
    public class ALMAProgressHelper : IProgress<int>
    {
        private readonly IProgress<AMLAProgressInfo> progress;
        private readonly string task;
        private readonly ALMAProgressType type;
        private readonly ALMAProgressHelper parent;
        private readonly int weight;
        /// <summary>
        /// Only ever appended to; the lock keeps adds apart from the averaging walk in
        /// ChildReported.
        /// </summary>
        private readonly List<ALMAProgressHelper> children = new List<ALMAProgressHelper>();
        private int percent;

        public ALMAProgressHelper(IProgress<AMLAProgressInfo> progress, string task, ALMAProgressType type)
        {
            this.progress = progress;
            this.task = task;
            this.type = type;
        }

        private ALMAProgressHelper(ALMAProgressHelper parent, string task, int weight, ALMAProgressType type)
            : this(parent.progress, parent.task + " - " + task, type)
        {
            this.parent = parent;
            // A negative weight counts as 0, so such a child never moves its parent's average.
            this.weight = Math.Max(0, weight);
        }

        public ALMAProgressHelper CreateChild(string name, int weight)
        {
            return CreateChild(name, weight, type);
        }

        public ALMAProgressHelper CreateChild(string name, int weight, ALMAProgressType type)
        {
            var child = new ALMAProgressHelper(this, name, weight, type);
            lock (children)
                children.Add(child);
            return child;
        }

        public void Report(int value)
        {
            Report(task, value, type);
        }

        public void Report(string stage)
        {
            Report(stage, percent, type);
        }

        public void Report(int value, ALMAProgressType reportType)
        {
            Report(task, value, reportType);
        }

        public void Report(string stage, int value, ALMAProgressType reportType)
        {
            // Clamped to 0..100, so 150 is stored as 100 and -5 as 0.
            percent = Math.Max(0, Math.Min(100, value));
            if (parent != null)
            {
                parent.ChildReported(stage, reportType);
                return;
            }
            progress?.Report(new AMLAProgressInfo(percent, stage, reportType));
        }

        private void ChildReported(string stage, ALMAProgressType reportType)
        {
            int total = 0;
            long sum = 0;
            lock (children)
            {
                foreach (var child in children)
                {
                    total += child.weight;
                    sum += (long)child.weight * child.percent;
                }
            }
            // Weighted mean, truncated: weights 1 and 3 at 100 and 20 percent give (100 + 60) / 4
            // = 40. When all weights are 0 the result is 0. The result becomes this helper's own
            // percent and goes up again from here.
            Report(stage, total == 0 ? 0 : (int)(sum / total), reportType);
        }
    }
}
