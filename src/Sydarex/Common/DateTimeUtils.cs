/*
 * Shifts a date by a number of Monday-to-Friday workdays, and measures the workday span between
 * two dates. Both can skip holidays that fall on weekdays. The adder estimates the end date from
 * whole weeks and then steps past each holiday in order. The counter first moves weekend endpoints
 * to a weekday boundary and then does the same week arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydarex.Common
{
internal static class DateTimeUtils
{
    public static DateTime AddFiveDaysWeekWorkdays(
        DateTime
        d0,
        double total_days,
        IEnumerable<DateTime> holidays = null)
    {
        int s = Math.Sign(total_days);
        int i = (int) Math.Truncate(total_days);
        // Each full five workdays adds two weekend days. Two more are added when the remainder
        // runs past Friday going forward or past Monday going back.
        double a = total_days + ((i / 5) * 2) +
            s * ((s * ((s << 1) + 3 - (i % 5) - (int) d0.DayOfWeek) < 0) ? 2 : 0);
        // Example: Wednesday plus 4 gives s = 1, i = 4 and no whole weeks, and 5 - 4 - 3 = -2 is
        // negative, so two weekend days are added; a = 6 lands on Tuesday.
        var dt = d0.AddDays(a);

        if (holidays != null)
        {
            // Holidays are visited in the direction of travel with the time of day dropped, and
            // weekend ones are skipped because they were never counted.
            var hs =
                from x in (s > 0) ?
                    holidays.OrderBy(x => x) : holidays.OrderByDescending(x => x)
                select x.Date into x
                where x.DayOfWeek != DayOfWeek.Saturday &&
                    x.DayOfWeek != DayOfWeek.Sunday
                select x;

            foreach (var h in hs)
            {
                if (h.Date.Between(d0.Date, dt.Date))
                {
                    // (s << 1) + 3 is 5 (Friday) going forward and 1 (Monday) going back; from
                    // that day the next workday is three days away, and from any other day it is
                    // one.
                    dt = dt.AddDays(s *
                        (((int) dt.DayOfWeek == (s << 1) + 3) ? 3 : 1));
                }

                // The holidays are sorted, so once one lies past dt, no later one can fall inside
                // the range.
                if (s * (dt.Date - h.Date).TotalDays < 0)
                    break;
            }
        }

        return dt;
    }

    public static double GetFiveDaysWeekWorkdays(
        DateTime
        date_start,
        DateTime
        date_end,
        IEnumerable<DateTime> holidays = null)
    {
        const double
            DAYS_PER_WEEK = 7;

        // s is -1 when counting forward, so forward spans come out positive and backward spans
        // negative.
        int s = (date_start < date_end) ? (-1) : 1;
        // A weekend start moves to the next Monday going forward, or to Saturday midnight going
        // back, and a weekend end mirrors this. Example: Monday 00:00 to the next Monday gives 7 -
        // 2 = 5.
        var d0 = (date_start.DayOfWeek == DayOfWeek.Saturday) ?
                date_start.Date.AddDays(1 - s) :
                (date_start.DayOfWeek == DayOfWeek.Sunday) ?
                        date_start.Date.AddDays(0 - s) : date_start;
        var d1 = (date_end.DayOfWeek == DayOfWeek.Saturday) ?
                date_end.Date.AddDays(1 + s) :
                (date_end.DayOfWeek == DayOfWeek.Sunday) ?
                        date_end.Date.AddDays(0 + s) : date_end;
        var d = d1 - d0;

        if (s * d.TotalDays < 0)
        {
            double days = d.TotalDays - ((int) (d.Days / DAYS_PER_WEEK)) * 2 +
                s * ((s * ((int) d0.DayOfWeek - (int) d1.DayOfWeek)) < 0 ?
                            2 :
                            0);

            double y = (holidays == null) ?
                    0 :
                    holidays.Select(x => x.Date).
                        Where(x => x.Between(d0.Date, d1.Date) &&
                                x.DayOfWeek != DayOfWeek.Saturday &&
                                x.DayOfWeek != DayOfWeek.Sunday).
                        Aggregate(0.0,
                            (r, x) => r + ((x == d0.Date) ?
                                        ((1 - s) >> 1) + s * d0.TimeOfDay.TotalDays :
                                    (x == d1.Date) ?
                                            ((1 + s) >> 1) - s * d1.TimeOfDay.TotalDays :
                                            1));

            return days + s * y;
        }
        else
        {
            return 0;
        }
    }
}
}
