// Stand-in for the GCM push plugin: keeps the five callbacks and never fires them.
using System;
using System.Collections.Generic;

public static class GCM
{
    static Action<string> onError;
    static Action<Dictionary<string, object>> onMessage;
    static Action<string> onRegistered;
    static Action<string> onUnregistered;
    static Action<int> onDeleteMessages;

    public static void Initialize()
    {
    }

    public static void SetErrorCallback(Action<string> callback) { onError = callback; }
    public static void SetMessageCallback(Action<Dictionary<string, object>> callback) { onMessage = callback; }
    public static void SetRegisteredCallback(Action<string> callback) { onRegistered = callback; }
    public static void SetUnregisteredCallback(Action<string> callback) { onUnregistered = callback; }
    public static void SetDeleteMessagesCallback(Action<int> callback) { onDeleteMessages = callback; }
}
