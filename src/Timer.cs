/*
 * Estimates current server Unix time in seconds by adding a stored server-minus-local offset to
 * the local clock.
 */
using UnityEngine;
using System;

public class Timer {
	static TimeSpan mTimeDiff;

	public static void SetServerTime(long serverTime)
	{
		mTimeDiff = new DateTime(1970, 1, 1).AddSeconds(serverTime) - DateTime.Now;
	}

	public static long GetServerTime()
	{
		return (long)((DateTime.Now + mTimeDiff) - new DateTime(1970, 1, 1)).TotalSeconds;
	}
}
