// Stand-in for the OneSignal push SDK: hands out one generated id, delivers nothing.
using System;
using UnityEngine;

public class OSNotificationOpenedResult { }

public class OneSignal
{
    public enum OSInFocusDisplayOption { Notification }

    public delegate void NotificationOpened(OSNotificationOpenedResult result);
    public delegate void IdsAvailableCallback(string playerID, string pushToken);

    public static OSInFocusDisplayOption inFocusDisplayType { get; set; }

    public static UnityBuilder StartInit(string appID, string googleProjectNumber)
    {
        return new UnityBuilder();
    }

    public static void IdsAvailable(IdsAvailableCallback callback)
    {
        string playerId = Guid.NewGuid().ToString();
        string pushToken = Guid.NewGuid().ToString("N");
        Engine.Post(() => callback(playerId, pushToken));
    }

    public static void SetSubscription(bool enable)
    {
    }

    public class UnityBuilder
    {
        /// <summary>
        /// The handler is dropped, so it never runs; OneSignal calls it when the user opens a
        /// notification.
        /// </summary>
        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            return this;
        }

        public void EndInit()
        {
        }
    }
}
