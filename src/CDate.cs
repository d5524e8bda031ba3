/*
 * Reduces DateTime values to the bounds of their day or month, and compares a value with today's
 * local date. IsToday, IsPast and IsFuture strip the time with Date before comparing.
 */
using System;

class CDate
{
	public static bool IsToday(DateTime pDateTime)
	{
		DateTime pToday = Date(DateTime.Now);

		return (Date(pDateTime) == pToday);
	}

	public static bool IsPast(DateTime pDateTime)
	{
		DateTime pToday = Date(DateTime.Now);

		return (Date(pDateTime) < pToday);
	}

	public static bool IsFuture(DateTime pDateTime)
	{
		DateTime pToday = Date(DateTime.Now);

		return (Date(pDateTime) > pToday);
	}

	public static DateTime Date(DateTime pDateTime)
	{
		// Hours, minutes, seconds and milliseconds become zero, so any two times on the same day
		// compare as equal.
		DateTime pDate = new DateTime(pDateTime.Year, pDateTime.Month, pDateTime.Day, 0, 0, 0);
		return pDate;
	}

	public static DateTime EndOfDate(DateTime pDateTime)
	{
		DateTime pEndOfDate = new DateTime(pDateTime.Year, pDateTime.Month, pDateTime.Day, 23, 59, 59);
		return pEndOfDate;
	}

	public static DateTime Month(DateTime pDateTime)
	{
		DateTime pMonth = new DateTime(pDateTime.Year, pDateTime.Month, 1, 0, 0, 0);
		return pMonth;
	}

	public static DateTime EndOfMonth(DateTime pDateTime)
	{
		// DaysInMonth picks the last day, for example 29 for February in a leap year. The time
		// stops at 23:59:59 with zero milliseconds, as in EndOfDate.
		DateTime pEndOfMonth = new DateTime(pDateTime.Year, pDateTime.Month, DateTime.DaysInMonth(pDateTime.Year, pDateTime.Month), 23, 59, 59);
		return pEndOfMonth;
	}
}
