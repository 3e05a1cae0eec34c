using UnityEngine;

/// <summary>
/// Reports errors the game catches itself. There is no crash service, so they go to the log.
/// </summary>
public class NorvitiaExceptionHandler
{
    private static NorvitiaExceptionHandler s_Instance = new NorvitiaExceptionHandler();

    public static NorvitiaExceptionHandler Instance
    {
        get { return s_Instance; }
    }

    public void CrashLog(string msg, string stack = "", string extra = "")
    {
        string text = msg;

        if (!string.IsNullOrEmpty(stack))
        {
            text += "\n" + stack;
        }

        if (!string.IsNullOrEmpty(extra))
        {
            text += "\n" + extra;
        }

        Debug.LogError(text);
    }
}
