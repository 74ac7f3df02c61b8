using System;
using UnityEngine;

namespace Torlara.Utils
{
  internal static class TimeUtil
  {
    /// <summary>
    /// This is shared by every caller and starts at 0 until a sync or SetOffset runs.
    /// </summary>
    private static long offset;

    /// <summary>
    /// Uses a backend dispatched datetime to calibrate current time
    /// </summary>
    /// <param name="correctTimeStamp">May or may not be in the same format. Not the responsibility of this function</param>
    internal static void SyncUsingTimestamp(string correctTimeStamp)
    {
      try
      {
        SyncUsingTimestamp(Int64.Parse(correctTimeStamp));
      }
      catch (Exception e)
      {
        Console.Warning("Clock offset could not be set. Defaulting to 0. Stack trace : " + e.Print());
        SetOffset(0);
      }
    }

    private static void SyncUsingTimestamp(long correctTimeStamp)
    {
      // The offset is server time minus local UTC time. Example: with server 1000 and local 900,
      // the offset is 100.
      offset = correctTimeStamp - DateTime.UtcNow.ToUnixTime();
    }

    /// <summary>
    /// Directly used to set an offset.
    /// </summary>
    internal static void SetOffset(long _offset)
    {
      offset = _offset;
    }

    internal static long GetOffset()
    {
      return offset;
    }

    /// <summary>
    /// Calculates unix timestamp (UTC) using offset 
    /// </summary>
    internal static long GetUnixUtcNowUsingOffset()
    {
      return GetHumanUtcNowUsingOffset().ToUnixTime();
    }

    internal static DateTime GetHumanUtcNowUsingOffset()
      {
        // This treats the offset as milliseconds, so the synced timestamp must use the same unit
        // that ToUnixTime returns.
        return DateTime.UtcNow.AddMilliseconds(offset);
      }

  }
}
