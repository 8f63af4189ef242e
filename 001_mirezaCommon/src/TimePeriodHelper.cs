/*
 * Maps each TimePeriod value to a TimeSpan of matching length, from one hour to fourteen days,
 * through a static switch. The class holds no state, so its constructor does nothing.
 */
namespace mireza.Common
{
	using System;

	public class TimePeriodHelper
	{
		public TimePeriodHelper()
		{
		}

		public static TimeSpan GetTimeSpan(TimePeriod timePeriod)
		{
			switch (timePeriod)
			{
				case TimePeriod.Never:
					return TimeSpan.MaxValue;

				case TimePeriod.OneHour:
					return TimeSpan.FromHours(1);

				case TimePeriod.TwoHours:
					return TimeSpan.FromHours(2);

				case TimePeriod.FourHours:
					return TimeSpan.FromHours(4);

				case TimePeriod.SixHours:
					return TimeSpan.FromHours(6);

				case TimePeriod.EightHours:
					return TimeSpan.FromHours(8);

				case TimePeriod.TenHours:
					return TimeSpan.FromHours(10);

				case TimePeriod.TwelveHours:
					return TimeSpan.FromHours(12);

				case TimePeriod.EighteenHours:
					return TimeSpan.FromHours(18);

				case TimePeriod.OneDay:
					return TimeSpan.FromDays(1);

				case TimePeriod.TwoDays:
					return TimeSpan.FromDays(2);

				case TimePeriod.FourDays:
					return TimeSpan.FromDays(4);

				case TimePeriod.OneWeek:
					return TimeSpan.FromDays(7);

				case TimePeriod.TwoWeeks:
					return TimeSpan.FromDays(14);

				// Never and any unlisted value, such as an integer cast to TimePeriod, both give
				// TimeSpan.MaxValue, so an unknown value is treated the same as Never.
				default:
					return TimeSpan.MaxValue;
			}
		}
	}
}
