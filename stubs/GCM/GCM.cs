// Stand-in for the GCM push plugin: takes the five callbacks and never fires them.
using System;
using System.Collections.Generic;

public static class GCM
{
    public static void Initialize()
    {
    }

    public static void SetErrorCallback(Action<string> callback) { }
    public static void SetMessageCallback(Action<Dictionary<string, object>> callback) { }
    public static void SetRegisteredCallback(Action<string> callback) { }
    public static void SetUnregisteredCallback(Action<string> callback) { }
    public static void SetDeleteMessagesCallback(Action<int> callback) { }
}
