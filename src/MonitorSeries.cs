/*
 * Samples this process's CPU share and working set, together with the summed granted rates of
 * running download and upload jobs, into a rolling window of the last 60 points. Each point's CPU
 * figure covers the interval since the previous call to Sample or ResetBaseline, so the spacing of
 * calls sets what a sample measures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace dramelio
{
    internal sealed class MonitorSeries : IDisposable
    {
        private readonly Process process = Process.GetCurrentProcess();
        private readonly Stopwatch elapsed = Stopwatch.StartNew();
        private TimeSpan cpu;
        private double lastTime;
        public bool Paused;
        public readonly List<SamplePoint> Samples = new();

        public MonitorSeries() => cpu = process.TotalProcessorTime;

        public void Sample(IEnumerable<Transfer> jobs)
        {
            // Process caches its counters, so Refresh is needed to read current CPU time and
            // working set.
            process.Refresh();
            var now = elapsed.Elapsed.TotalSeconds;
            var nextCpu = process.TotalProcessorTime;
            // CPU time used divided by wall time and core count, for example 0.5 s over 1 s on 4
            // cores gives 12.5%, capped at 100. An interval of 1 ms or less yields 0 to avoid
            // dividing by a near-zero span.
            var usage = now - lastTime <= .001 ? 0 : Math.Min(100, 100 * (nextCpu - cpu).TotalSeconds / (now - lastTime) / Environment.ProcessorCount);
            cpu = nextCpu; lastTime = now;
            var active = jobs.Where(j => j.State == "进行中").ToList();
            var download = active.Where(j => j.Kind == "下载").Sum(j => j.GrantedRate);
            var upload = active.Where(j => j.Kind != "下载").Sum(j => j.GrantedRate);
            // The Values order is CPU percent, working set in MiB, download rate, upload rate;
            // readers index by this position.
            Samples.Add(new SamplePoint { Time = DateTime.Now, Values = new[] { Math.Max(0, usage), process.WorkingSet64 / 1_048_576.0, download, upload } });
            if (Samples.Count > 60) Samples.RemoveAt(0);
        }

        /// <summary>
        /// Moves the baseline to now, so the next Sample measures only the time after this call
        /// rather than any gap before it.
        /// </summary>
        public void ResetBaseline()
        {
            process.Refresh();
            cpu = process.TotalProcessorTime;
            lastTime = elapsed.Elapsed.TotalSeconds;
        }

        public void Dispose() => process.Dispose();
        public sealed class SamplePoint { public DateTime Time; public double[] Values; }
    }
}
