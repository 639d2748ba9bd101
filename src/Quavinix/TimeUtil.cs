using System;

namespace Quavinix
{
	public static class TimeUtil
	{
		/// <summary>
		/// Simple "enum"-like mapping to the time/date values in Windows.
		/// 
		/// See https://msdn.microsoft.com/en-us/library/az4se3k1(v=vs.110).aspx
		/// </summary>
		public enum TimeFormat
		{
			ShortTime,
			ShortDate,
			LongTime,
			LongDate,
			LongDate_ShortTime,
			FullDateTime,
			ShortDate_ShortTime,
			ShortDate_LongTime,
			MonthDay,
			YearMonth,
			RFC1123,
			SortableDateTime,
			UniversalSortableDateTime,
			DayOfWeek,
			AbbreviatedDayOfWeek,
			DayOfMonth,
			MonthNumber,
			Month,
			AbbreviatedMonth
		}

		// To go from DateTime objects to an appropriately formatted string
		// Versions using our crude TimeFormat enum, and ones using the Windows
		// formatting strings
		public static string GetTimeFormatted (DateTime time, string format)
		{
			return string.Format (format, time);
		}

		public static string GetTimeFormatted (DateTime time, TimeFormat format)
		{
			return GetTimeFormatted (time, GetTimeFormat (format));
		}

		// To calculate time differential.  This seemingly overly-generic-looking
		// thing is so we can use whatever metric makes the most sense to display
		// uniformly.  i.e. if it's less than an hour, then display as minutes, but
		// if more than an hour, display as hours, and so on.
		public static int GetSecondsRemaining (DateTime start, DateTime end)
		{
			return ((end - start).Seconds);
		}

		public static int GetTotalSecondsRemaining (DateTime start, DateTime end)
		{
			TimeSpan timeSpan = end.Subtract(start);
			double result = Math.Round(timeSpan.TotalSeconds);
			// The total is clamped to the int range before conversion, so very long spans cannot
			// overflow Convert.ToInt32.
			result = Math.Min(int.MaxValue, Math.Max(int.MinValue, result));

			return Convert.ToInt32(result);
		}

		public static int GetMinutesRemaining (DateTime start, DateTime end)
		{
			return ((end - start).Minutes);
		}

		public static int GetTotalMinutesRemaining (DateTime start, DateTime end)
		{
			// This and the other Total methods round to the nearest whole unit without clamping,
			// so extreme spans overflow the conversion.
			return Convert.ToInt32( Math.Round( ( end - start ).TotalMinutes ) );
		}

		public static int GetHoursRemaining (DateTime start, DateTime end)
		{
			return ((end - start).Hours);
		}

		public static int GetTotalHoursRemaining (DateTime start, DateTime end)
		{
			return Convert.ToInt32( Math.Round( ( end - start ).TotalHours ) );
		}

		public static int GetDaysRemaining (DateTime start, DateTime end)
		{
			return ((end - start).Days);
		}

		public static int GetTotalDaysRemaining (DateTime start, DateTime end)
		{
			return Convert.ToInt32( Math.Round( ( end - start ).TotalDays ) );
		}

		#region Conversion Helpers
		private static string GetTimeFormat (TimeFormat format)
		{
			string formatString = string.Empty;
			switch (format) {
			case TimeFormat.ShortTime:
				formatString = "{0:t}";
				break;
			case TimeFormat.ShortDate:
				formatString = "{0:d}";
				break;
			case TimeFormat.LongTime:
				formatString = "{0:T}";
				break;
			case TimeFormat.LongDate:
				formatString = "{0:D}";
				break;
			case TimeFormat.LongDate_ShortTime:
				formatString = "{0:f}";
				break;
			case TimeFormat.FullDateTime:
				formatString = "{0:F}";
				break;
			case TimeFormat.ShortDate_ShortTime:
				formatString = "{0:g}";
				break;
			case TimeFormat.ShortDate_LongTime:
				formatString = "{0:G}";
				break;
			case TimeFormat.MonthDay:
				formatString = "{0:m}";
				break;
			case TimeFormat.YearMonth:
				formatString = "{0:y}";
				break;
			case TimeFormat.RFC1123:
				formatString = "{0:r}";
				break;
			case TimeFormat.SortableDateTime:
				formatString = "{0:s}";
				break;
			case TimeFormat.UniversalSortableDateTime:
				formatString = "{0:u}";
				break;
			case TimeFormat.DayOfWeek:
				formatString = "{0:dddd}";
				break;
			case TimeFormat.AbbreviatedDayOfWeek:
				formatString = "{0:ddd}";
				break;
			case TimeFormat.DayOfMonth:
				formatString = "{0:dd}";
				break;
			case TimeFormat.MonthNumber:
				formatString = "{0:MM}";
				break;
			case TimeFormat.Month:
				formatString = "{0:MMMM}";
				break;
			case TimeFormat.AbbreviatedMonth:
				formatString = "{0:MMM}";
				break;
			}
			// An unmatched value gives an empty pattern, so the formatted result is empty.
			return formatString;
		}
		#endregion
	}
}
