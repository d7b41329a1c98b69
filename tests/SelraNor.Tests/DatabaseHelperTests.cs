/*
 * Tests DatabaseHelper.CalculateNextRunTime for each backup method, starting from a fixed
 * Wednesday at 10:30. A method's unused schedule fields stay at their defaults.
 */
using System;
using SelraNor.Enums;
using SelraNor.Helpers;
using Xunit;

namespace SelraNor.Tests
{
    public class DatabaseHelperTests
    {
        // A Wednesday.
        static readonly DateTime Now = new DateTime(2026, 12, 16, 10, 30, 0);

        /// <summary>
        /// Only the fields the schedule reads are set, and each method uses just some of them.
        /// </summary>
        static AppConfig Schedule(BackupMethod method, int hour = 0, int minute = 0, DayOfWeek day = DayOfWeek.Sunday, int interval = 0) =>
            new AppConfig
            {
                MethodBackup = method,
                UserInput = new UserInput { IntervalMinutes = interval, ScheduledHour = hour, ScheduledMinute = minute, ScheduledDayOfWeek = day }
            };

        [Fact]
        public void MinutelyRunsAfterTheInterval()
        {
            // Minutely ignores the clock fields and adds the interval: 10:30 plus 45 minutes gives
            // 11:15.
            Assert.Equal(Now.AddMinutes(45), DatabaseHelper.CalculateNextRunTime(Schedule(BackupMethod.Minutely, interval: 45), Now));
        }

        [Fact]
        public void DailyRunsTodayBeforeTheSetTimeAndTomorrowAfterIt()
        {
            // 22:15 is still ahead of 10:30, so the run is today. 8:00 has already passed, so the
            // run moves to the next day.
            Assert.Equal(new DateTime(2026, 12, 16, 22, 15, 0), DatabaseHelper.CalculateNextRunTime(Schedule(BackupMethod.Daily, 22, 15), Now));
            Assert.Equal(new DateTime(2026, 12, 17, 8, 0, 0), DatabaseHelper.CalculateNextRunTime(Schedule(BackupMethod.Daily, 8, 0), Now));
        }

        [Fact]
        public void WeeklyRunsOnTheNextSetDayAcrossTheWeeksEnd()
        {
            // Monday is five days after Wednesday. When the day is Wednesday itself, 9:00 is
            // already past at 10:30, so the run is seven days later.
            Assert.Equal(new DateTime(2026, 12, 21, 9, 0, 0), DatabaseHelper.CalculateNextRunTime(Schedule(BackupMethod.Weekly, 9, 0, DayOfWeek.Monday), Now));
            Assert.Equal(new DateTime(2026, 12, 23, 9, 0, 0), DatabaseHelper.CalculateNextRunTime(Schedule(BackupMethod.Weekly, 9, 0, DayOfWeek.Wednesday), Now));
        }

        [Fact]
        public void NoMethodLeavesTheScheduleOff()
        {
            // With no method, the result is DateTime.MinValue even though a time and an interval
            // are set.
            Assert.Equal(DateTime.MinValue, DatabaseHelper.CalculateNextRunTime(Schedule(BackupMethod.None, 9, 0, interval: 45), Now));
        }
    }
}
