/*
 * Estimates GPU load from the Windows "GPU Engine" performance counters, counting only 3D-engine
 * instances. Each Read compares fresh raw samples with those from the previous call, so the first
 * call yields no values and returns false. It sums utilization per adapter for all processes and
 * for this process, picks one adapter, and stores clamped Total and Own. Available becomes false
 * when the category or counter is missing, or after five failures in a row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

// Оценка за GPU utilization чрез PDH "GPU Engine\Utilization Percentage",
// engtype_3D.
internal class GpuMeter
{
    PerformanceCounterCategory cat;
    Dictionary<string, CounterSample> prev = new Dictionary<string, CounterSample>();
    /// <summary>
    /// Used to match instance names that begin with "pid_&lt;id&gt;_".
    /// </summary>
    int pid = Process.GetCurrentProcess().Id;
    int fails;

    public bool Available = true;
    /// <summary>
    /// Stays -1 until a Read has succeeded.
    /// </summary>
    public double Total = -1;
    public double Own;

    public bool Read()
    {
        try
        {
            if (cat == null)
            {
                if (!PerformanceCounterCategory.Exists("GPU Engine")) { Available = false; return false; }
                cat = new PerformanceCounterCategory("GPU Engine");
            }
            var cols = cat.ReadCategory();
            var util = cols["Utilization Percentage"];
            if (util == null) { Available = false; return false; }

            var cur = new Dictionary<string, CounterSample>();
            var engByLuid = new Dictionary<string, double>();
            var ownByLuid = new Dictionary<string, double>();
            string ourPid = "pid_" + pid + "_";

            foreach (InstanceData d in util.Values)
            {
                string inst = d.InstanceName;
                if (inst.IndexOf("engtype_3D", StringComparison.OrdinalIgnoreCase) < 0) continue;
                CounterSample cs = d.Sample;
                cur[inst] = cs;
                CounterSample p;
                if (prev.TryGetValue(inst, out p))
                {
                    // Calculate turns two raw samples into the utilization over the interval
                    // between them.
                    double v = CounterSample.Calculate(p, cs);
                    int li = inst.IndexOf("luid_"), pi = inst.IndexOf("_phys");
                    // The adapter key runs from "luid_" up to, but not including, "_phys". Names
                    // lacking these parts are grouped under "x".
                    string luid = (li >= 0 && pi > li) ? inst.Substring(li, pi - li) : "x";
                    double t; engByLuid.TryGetValue(luid, out t); engByLuid[luid] = t + v;
                    if (inst.StartsWith(ourPid, StringComparison.OrdinalIgnoreCase))
                    {
                        double o; ownByLuid.TryGetValue(luid, out o); ownByLuid[luid] = o + v;
                    }
                }
            }
            // Instances that have vanished drop out here. New instances get a value on the next
            // call.
            prev = cur;
            fails = 0;
            Available = true;

            // адаптерът, на който рисуваме ние, иначе този с най-голяма 3D дейност
            string best = null; double bestScore = -1;
            foreach (var kv in engByLuid)
            {
                double ownOnAdapter; ownByLuid.TryGetValue(kv.Key, out ownOnAdapter);
                // Own use is weighted by 1000, so any adapter this process uses wins. Own 0.1 on
                // adapter A scores at least 100, which beats adapter B at 90 total with no own
                // use.
                double score = ownOnAdapter * 1000 + kv.Value;
                if (score > bestScore) { bestScore = score; best = kv.Key; }
            }
            if (best == null) return false;
            // Summed engines can exceed 100, hence the clamp. Own is capped at Total.
            Total = Math.Min(100, engByLuid[best]);
            double ownOnBest; ownByLuid.TryGetValue(best, out ownOnBest);
            Own = Math.Min(Total, ownOnBest);
            return true;
        }
        catch (Exception ex)
        {
            fails++;
            // Each failure from the fifth in a row onward is logged, until a success resets the
            // count.
            if (fails >= 5) { Available = false; Log.Write("gpumeter: " + ex.Message); }
            return false;
        }
    }
}
