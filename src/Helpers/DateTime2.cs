using System;

namespace SelraNor.Helpers
{
    /// <summary>
    /// The program's clock and the day and hour bounds its filters and reports use. The bounds
    /// also work as extension calls, e.g. <c>date.StartOfDay()</c>.
    /// </summary>
    public static class DateTime2
    {
        public static DateTime Now => DateTime.Now;

        public static DateTime StartOfDay(this DateTime time) => time.Date;

        public static DateTime StartOfDay() => StartOfDay(Now);

        public static DateTime EndOfDay(this DateTime time) => time.Date.AddDays(1).AddTicks(-1);

        public static DateTime EndOfDay() => EndOfDay(Now);

        public static DateTime StartOfHour(this DateTime time) => time.Date.AddHours(time.Hour);

        public static DateTime EndOfHour(this DateTime time) => StartOfHour(time).AddHours(1).AddTicks(-1);
    }
}
