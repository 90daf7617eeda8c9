using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Trace of where the auto-sail quantity was reset (stack traces with their time), kept for bug reports
/// </summary>
public static class QtyDebug
{
    private const int MAX_LOGS = 20;

    private static List<string> s_logs = new List<string>();

    public static List<string> Logs
    {
        get { return s_logs; }
    }

    public static void AddLog(string stackTrace, long timestampS)
    {
        string log = string.Format("{0} : {1}", timestampS, stackTrace);
        s_logs.Add(log);
        if (s_logs.Count > MAX_LOGS)
            s_logs.RemoveAt(0);
        Debug.Log(("[QtyDebug] " + log).ColorTo("7a92ffff"));
    }
}
