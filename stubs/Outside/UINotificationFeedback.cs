// Stand-in for the iOS haptic feedback plug-in (UINotificationFeedback): no device here, each impact is a line on standard error.
public static class UINotificationFeedback
{
    public enum ImpactType { Light, Medium, Heavy }

    public static void Impact(ImpactType type)
    {
        System.Console.Error.WriteLine("UINotificationFeedback.Impact " + type);
    }
}
