// Stand-in for the maker's toolkit class MetricsController: usage items (feature, item, action, page and
// extra values) are written to the trace.
using System.Diagnostics;

namespace MiteVelToolkit.Metrics
{
    public static class MetricsController
    {
        public static void LogItem(string feature, string item, string action, string pageId = null, params string[] extra)
        {
            Trace.WriteLine("Metrics: " + feature + "," + item + "," + action + "," + pageId
                + (extra == null || extra.Length == 0 ? string.Empty : "," + string.Join(",", extra)));
        }
    }
}
