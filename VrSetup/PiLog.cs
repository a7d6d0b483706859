using UnityEngine;

/// <summary>
/// One log line: the sender's type name (or "-" without a sender), then the text.
/// </summary>
public static class PiLog
{
    public static void i(object sender, string text)
    {
        Debug.Log("[" + (sender != null ? sender.GetType().Name : "-") + "] " + text);
    }
}
