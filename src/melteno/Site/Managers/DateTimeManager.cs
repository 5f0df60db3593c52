/*
 * Date helpers built on System.DateTime. DateDiff measures a span in a chosen Interval unit, and
 * DateAdd moves a date by a count of such units. GetWeek computes a Monday-based week number,
 * where week 1 is the first week with at least four days in January. Parse turns a string into a
 * nullable DateTime and falls back to dash-separated numbers. The methods are static and share no
 * state; only GetWeek calls itself, to borrow the previous year's last week.
 */
namespace Melteno.Site.Managers
{
    using System;

    public class DateTimeManager
    {
        public enum Interval
        {
            Second,
            Miliseconds,
            Minute,
            Hour,
            Day,
            Week,
            Month,
            Quarter,
            Year
        }

        public static double DateDiff(Interval interval, DateTime startDateTime, DateTime endDateTime)
        {
            var differenceValue = 0.0;

            // Subtracting ticks ignores DateTimeKind. When endDateTime is earlier than
            // startDateTime, the span is negative, so every case returns a negative value.
            var ts = new TimeSpan(endDateTime.Ticks - startDateTime.Ticks);

            // Calculate the interval to be returned
            switch (interval)
            {
                case Interval.Miliseconds:
                    differenceValue = ts.TotalMilliseconds;
                    break;
                // ts.Days is only the whole-day part, so a span of 1 day 23 hours gives 1. The
                // smaller units use the fractional Total values instead.
                case Interval.Day:
                    differenceValue = ts.Days;
                    break;
                case Interval.Hour:
                    differenceValue = ts.TotalHours;
                    break;
                case Interval.Minute:
                    differenceValue = ts.TotalMinutes;
                    break;
                // Months, quarters and years use int division of whole days, so results are
                // truncated: 59 days gives 1 month, and 89 days gives 89/30 = 2, then 2/3 = 0
                // quarters.
                case Interval.Month:
                    differenceValue = ts.Days / 30;
                    break;
                case Interval.Quarter:
                    differenceValue = (ts.Days / 30) / 3;
                    break;
                case Interval.Second:
                    differenceValue = ts.TotalSeconds;
                    break;
                case Interval.Week:
                    differenceValue = ts.Days / 7;
                    break;
                case Interval.Year:
                    differenceValue = ts.Days / 365;
                    break;
            }

            return differenceValue;
        }

        public static DateTime DateAdd(DateTime startDateTime, Interval interval, int duration)
        {
            // An Interval with no case below, such as Miliseconds, returns this default DateTime
            // (DateTime.MinValue), not startDateTime.
            var result = new DateTime();

            switch (interval)
            {
                case Interval.Day:
                    result = startDateTime.AddDays(duration);
                    break;
                case Interval.Hour:
                    result = startDateTime.AddHours(duration);
                    break;
                case Interval.Minute:
                    result = startDateTime.AddMinutes(duration);
                    break;
                case Interval.Month:
                    // AddMonths clamps to the last day of the target month, so adding a month to
                    // the 31st lands on that month's final day. Quarters reuse this at three
                    // months each.
                    result = startDateTime.AddMonths(duration);
                    break;
                case Interval.Quarter:
                    result = startDateTime.AddMonths(duration * 3);
                    break;
                case Interval.Second:
                    result = startDateTime.AddSeconds(duration);
                    break;
                case Interval.Week:
                    result = startDateTime.AddDays(duration * 7);
                    break;
                case Interval.Year:
                    result = startDateTime.AddYears(duration);
                    break;
            }

            return result;
        }

        public static int GetWeek(DateTime date)
        {
            bool hasWeek53 = false;
            int dayOfYear = date.DayOfYear;
            // DayOfWeek numbers Sunday as 0. Remapping it to 7 below gives Monday 1 through Sunday
            // 7, while Thursday stays 4 for the comparison further down.
            int iStartDayOfWeek = (int)new DateTime(date.Year, 1, 1).DayOfWeek;
            int iEndDayOfWeek = (int)new DateTime(date.Year, 12, 31).DayOfWeek;
            if (iStartDayOfWeek == (int)DayOfWeek.Sunday)
            {
                iStartDayOfWeek = 7;
            }
            if (iEndDayOfWeek == (int)DayOfWeek.Sunday)
            {
                iEndDayOfWeek = 7;
            }
            // This is the number of January days in the Monday-to-Sunday week that contains 1
            // January: a Monday start gives 7 and a Sunday start gives 1.
            int daysInFirstWeek = 8 - iStartDayOfWeek;
            // A year whose first or last day is a Thursday keeps a week 53. In any other year, a
            // result above 52 is turned into week 1 of the next year below.
            if (iStartDayOfWeek == (int)DayOfWeek.Thursday || iEndDayOfWeek == (int)DayOfWeek.Thursday)
            {
                hasWeek53 = true;
            }
            // Example for a year starting on a Thursday (4): daysInFirstWeek is 4, so day 1 gives
            // ceil(-3/7) = 0 and day 5 gives ceil(1/7) = 1. The adjustment below makes these weeks
            // 1 and 2.
            int resultWeek = (int)Math.Ceiling((dayOfYear - daysInFirstWeek) / 7.0);
            // A first partial week with four or more January days counts as week 1. With three or
            // fewer days, those days come out as 0 here.
            if (daysInFirstWeek >= 4)
            {
                resultWeek = resultWeek + 1;
            }

            if (resultWeek > 52 && !hasWeek53)
            {
                resultWeek = 1;
            }
            // Week 0 means the date sits in a partial week belonging to the previous year. It
            // therefore takes the week of that year's 31 December, whose day-of-year is large
            // enough that it can never be 0.
            if (resultWeek == 0)
            {
                resultWeek = GetWeek(new DateTime(date.Year - 1, 12, 31));
            }
            return resultWeek;
        }

        public static DateTime? Parse(string d)
        {
            if (string.IsNullOrEmpty(d))
            {
                return null;
            }

            DateTime? p = null;
            // TryParse with no culture argument uses the current culture, so which strings reach
            // the fallback depends on the server's culture settings.
            if (!DateTime.TryParse(d, out DateTime b))
            {
                if (d.Contains("-"))
                {
                    var s = d.Split("-".ToCharArray());
                    // Only exactly three dash-separated parts are tried; any other count returns
                    // null.
                    if (s.Length == 3)
                    {

                        try
                        {
                            // Year-month-day is tried first. A day-month-year string fails here
                            // because its four-digit year lands in the day slot. Non-numeric parts
                            // also throw, and the empty catch lets the second order be tried.
                            p = new DateTime(int.Parse(s[0]), int.Parse(s[1]), int.Parse(s[2]));
                        }
                        catch
                        {
                        }

                        if (!p.HasValue)
                        {
                            try
                            {
                                // Day-month-year is tried second; if this also throws, the method
                                // returns null instead of an error.
                                p = new DateTime(int.Parse(s[2]), int.Parse(s[1]), int.Parse(s[0]));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            else
            {
                p = b;
            }
            return p;
        }
    }
}
