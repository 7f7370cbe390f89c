// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): no analytics server here, each event is a line on standard error.
namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }

    public static class GameAnalytics
    {
        public static void Initialize()
        {
            System.Console.Error.WriteLine("GameAnalytics.Initialize");
        }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression)
        {
            System.Console.Error.WriteLine("GameAnalytics.NewProgressionEvent " + status + " " + progression);
        }

        public static void NewDesignEvent(string eventName)
        {
            System.Console.Error.WriteLine("GameAnalytics.NewDesignEvent " + eventName);
        }

        public static void NewDesignEvent(string eventName, float value)
        {
            System.Console.Error.WriteLine("GameAnalytics.NewDesignEvent " + eventName + " " + value);
        }
    }
}
