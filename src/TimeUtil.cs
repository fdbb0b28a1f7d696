/*
 * Measures and formats countdowns against GameData's server time, not the local clock.
 */
using System;

public static class TimeUtil
{
    public static TimeSpan getTimeRemaining(DateTime eTime)
    {
        DateTime serverTime = Data.GameData.gameData.ServerTime;

        // Clamped to zero once server time has passed eTime.
        return serverTime > eTime ? new TimeSpan(0L) : eTime - serverTime;
    }

    public static string getTimeRemainingStr(DateTime eTime)
    {
        return getTimeStr(getTimeRemaining(eTime).TotalMilliseconds);
    }

    public static float getTimeRemainingPercent(DateTime sTime, DateTime eTime)
    {
        // Share of the sTime–eTime span still left; an empty or reversed span gives 0.
        return eTime <= sTime ? 0f : (float)(getTimeRemaining(eTime).TotalMilliseconds / (eTime - sTime).TotalMilliseconds);
    }

    public static TimeSpan getTotalTime(DateTime sTime, DateTime eTime)
    {
        return eTime <= sTime ? new TimeSpan(0L) : eTime - sTime;
    }

    public static string getTimeStr(double ms)
    {
        int SEC = 1000;
        int MIN = SEC * 60;
        int HOUR = MIN * 60;
        // Adding 500 rounds to the nearest second: 3,725,400 ms gives "01:02:05"; hours pad to two
        // digits but aren't capped, minutes and seconds keep their last two digits.
        ms += 500;
        int hour = (int)(ms / HOUR);
        int min = (int)((ms - (double)hour * HOUR) / MIN);
        int sec = (int)((ms - (double)hour * HOUR - min * MIN) / SEC);
        string strHour = hour.ToString();
        string strMin = "0" + min;
        string strSec = "0" + sec;
        strMin = strMin.Substring(strMin.Length - 2, 2);
        strSec = strSec.Substring(strSec.Length - 2, 2);
        strHour = strHour.Length < 2 ? "0" + strHour : strHour;
        return strHour + ":" + strMin + ":" + strSec;
    }
}
