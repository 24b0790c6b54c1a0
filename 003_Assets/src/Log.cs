/*
 * Static console logger whose methods each write only when the fixed LOG_LEVEL is at or above
 * their own level. Output carries a tag, a timestamp and color markup, and is written through
 * Debug.Log.
 */
using System;
using UnityEngine;

/*
 * [LogLevel]
 * なし
 * ERROR
 * PERFORMANCE
 * WARNING
 * INFO
 * DEBUG
 */
public class Log
{
    private static readonly LEVEL LOG_LEVEL = LEVEL.NONE;
    private const string TAG_ERR = "[ERR]";
    private const string TAG_PFM = "[PFM]";
    private const string TAG_WRN = "[WRN]";
    private const string TAG_INF = "[INF]";
    private const string TAG_DBG = "[DBG]";

    /// <summary>
    /// Values run 0 to 5 in this order, and the methods' &gt;= checks rely on it, so a higher level
    /// includes all lower ones.
    /// </summary>
    private enum LEVEL
    {
        NONE = 0,
        ERROR,
        PERFORMANCE,
        WARNNING,
        INFO,
        DEBUG
    }

    public static void E(string message)
    {
        if (LOG_LEVEL >= LEVEL.ERROR)
        {
            Out(TAG_ERR + message, "red");
        }
    }

    public static void P(string message)
    {
        if (LOG_LEVEL >= LEVEL.PERFORMANCE)
        {
            Out(TAG_PFM + message, "green");
        }
    }

    public static void W(string message)
    {
        if (LOG_LEVEL >= LEVEL.WARNNING)
        {
            Out(TAG_WRN + message, "yellow");
        }
    }

    public static void I(string message)
    {
        if (LOG_LEVEL >= LEVEL.INFO)
        {
            Out(TAG_INF + message, "white");
        }
    }

    public static void D(string message)
    {
        if (LOG_LEVEL >= LEVEL.DEBUG)
        {
            Out(TAG_DBG + message, "grey");
        }
    }

    private static void Out(string message, string colorName)
    {
        // Hours, minutes, seconds and four fractional digits, with a trailing space before the
        // message.
        var date = DateTime.Now.ToString("HH:mm:ss.ffff ");
        // The color tags are rich text that the Unity console renders as the given color.
        Debug.Log($"<color={colorName}>" + date + message + "</color>");
    }
}
