// Stand-in for the Facebook SDK for Unity (Facebook.Unity): no Facebook here, each call is a line on standard error.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public static class FB
    {
        public static void Init()
        {
            System.Console.Error.WriteLine("FB.Init");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string values = parameters == null ? "" : " " + string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value));
            System.Console.Error.WriteLine("FB.LogAppEvent " + logEvent + values);
        }
    }
}
