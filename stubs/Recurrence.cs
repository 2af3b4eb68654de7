// Stand-in for the host (Outlook recurrence patterns and their exceptions), used to run the add-in without Outlook.
using System;
using System.Collections.Generic;

namespace Outlook
{
    public class RecurrencePattern
    {
        internal static readonly DateTime NoEnd = new DateTime(4500, 12, 31);
        readonly AppointmentItem owner;
        readonly object sync = new object();
        readonly List<Exception> exceptions = new List<Exception>();   // ordered by original date
        OlRecurrenceType type;
        OlDaysOfWeek mask;
        int instance, interval = 1, dayOfMonth, monthOfYear, duration;
        DateTime startTime, patternStart, patternEnd = NoEnd;
        int? occurrences;   // computed on demand, forgotten when the pattern changes

        internal RecurrencePattern(AppointmentItem owner)
        {
            this.owner = owner;
            FollowItem();
            RecurrenceType = OlRecurrenceType.olRecursWeekly;
            Exceptions = new Exceptions(exceptions, sync);
        }

        /// <summary>Setting the type resets the pattern to Outlook's defaults taken from the item's start.</summary>
        public OlRecurrenceType RecurrenceType
        {
            get { return type; }
            set
            {
                DateTime s = owner.Start;
                lock (sync)
                {
                    type = value; interval = 1; mask = 0; instance = 0; dayOfMonth = 0; monthOfYear = 0;
                    switch (value)
                    {
                        case OlRecurrenceType.olRecursWeekly: mask = Day(s); break;
                        case OlRecurrenceType.olRecursMonthly: dayOfMonth = s.Day; break;
                        case OlRecurrenceType.olRecursMonthNth: instance = (s.Day - 1) / 7 + 1; mask = Day(s); break;
                        case OlRecurrenceType.olRecursYearly: monthOfYear = s.Month; dayOfMonth = s.Day; break;
                    }
                    Changed();
                }
            }
        }

        public OlDaysOfWeek DayOfWeekMask { get { return mask; } set { lock (sync) { mask = value; Changed(); } } }
        public int Instance { get { return instance; } set { lock (sync) { instance = InRange(value, 1, 5); Changed(); } } }
        public int Interval { get { return interval; } set { lock (sync) { interval = InRange(value, 1, 999); Changed(); } } }
        public int DayOfMonth { get { return dayOfMonth; } set { lock (sync) { dayOfMonth = InRange(value, 1, 31); Changed(); } } }
        public int MonthOfYear { get { return monthOfYear; } set { lock (sync) { monthOfYear = InRange(value, 1, 12); Changed(); } } }

        /// <summary>Only the time of day counts. Setting it keeps Duration and moves EndTime.</summary>
        public DateTime StartTime
        {
            get { return startTime; }
            set { lock (sync) { startTime = value; Changed(); } Apply(); }
        }

        /// <summary>Only the time of day counts. Setting it changes Duration (an end before the start is on the next day).</summary>
        public DateTime EndTime
        {
            get { return startTime.AddMinutes(duration); }
            set
            {
                int minutes = (int)Math.Round((TimeOfDay(value) - TimeOfDay(startTime)).TotalMinutes);
                Duration = minutes < 0 ? minutes + 1440 : minutes;
            }
        }

        public int Duration
        {
            get { return duration; }
            set { lock (sync) duration = InRange(value, 0, int.MaxValue); Apply(); }
        }

        public DateTime PatternStartDate
        {
            get { return patternStart; }
            set { lock (sync) { patternStart = value.Date; Changed(); } Apply(); }
        }

        public DateTime PatternEndDate
        {
            get { return patternEnd; }
            set { lock (sync) { patternEnd = value.Date; Changed(); } }
        }

        /// <summary>
        /// Read-only here; Outlook also lets NoEndDate be set to true to remove the end date.
        /// </summary>
        public bool NoEndDate { get { return patternEnd == NoEnd; } }

        /// <summary>How many dates the pattern gives from PatternStartDate through PatternEndDate, deleted ones included.</summary>
        public int Occurrences
        {
            // Only a getter here; in Outlook, setting Occurrences makes the series end after that
            // many dates and moves PatternEndDate to match.
            get
            {
                lock (sync)
                {
                    if (occurrences == null)
                    {
                        int n = 0;
                        for (DateTime d = patternStart; d <= patternEnd; d = d.AddDays(1))
                            if (Produces(d)) n++;
                        occurrences = n;
                    }
                    return occurrences.Value;
                }
            }
        }

        public Exceptions Exceptions { get; }

        /// <summary>The occurrence starting at this date and the series' start time; anything else throws as Outlook does.</summary>
        public AppointmentItem GetOccurrence(DateTime StartDate)
        {
            lock (sync)
            {
                DateTime day = StartDate.Date;
                if (TimeOfDay(StartDate) != TimeOfDay(startTime) || day < patternStart || day > patternEnd || !Produces(day))
                    throw Host.NoOccurrence();
                Exception ex = Find(day);
                if (ex != null)
                {
                    if (ex.Deleted) throw Host.NoOccurrence();
                    return ex.Item;
                }
                return new AppointmentItem(owner, day + TimeOfDay(startTime), duration);
            }
        }

        /// <summary>Keeps the series' time of day, duration and start date as the item's.</summary>
        internal void FollowItem()
        {
            lock (sync)
            {
                startTime = owner.Start;
                duration = owner.Duration;
                patternStart = owner.Start.Date;
                occurrences = null;
            }
        }

        internal void RecordChanged(AppointmentItem occurrence)
        {
            lock (sync)
            {
                Exception ex = Find(occurrence.OriginalDate.Date);
                if (ex == null) Insert(new Exception(occurrence.OriginalDate, occurrence));
                else if (ex.Deleted) throw Host.NoOccurrence();
                else ex.Item = occurrence;
            }
        }

        internal void RecordDeleted(DateTime originalDate)
        {
            lock (sync)
            {
                Exception ex = Find(originalDate.Date);
                if (ex == null) Insert(new Exception(originalDate, null) { Deleted = true });
                else if (ex.Deleted) throw Host.NoOccurrence();
                else { ex.Deleted = true; ex.Item = null; }
            }
        }

        /// <summary>The same settings, without exceptions, for a copy of the series.</summary>
        internal RecurrencePattern CloneFor(AppointmentItem copy)
        {
            lock (sync)
            {
                var p = new RecurrencePattern(copy);
                p.type = type; p.mask = mask; p.instance = instance; p.interval = interval;
                p.dayOfMonth = dayOfMonth; p.monthOfYear = monthOfYear; p.startTime = startTime;
                p.duration = duration; p.patternStart = patternStart; p.patternEnd = patternEnd;
                return p;
            }
        }

        /// <summary>Whether the pattern gives this date (PatternStartDate onwards; the end date is checked by callers).</summary>
        bool Produces(DateTime d)
        {
            DateTime s = patternStart;
            if (d < s) return false;
            int months = (d.Year - s.Year) * 12 + d.Month - s.Month;
            switch (type)
            {
                case OlRecurrenceType.olRecursDaily:
                    return (d - s).Days % interval == 0;
                case OlRecurrenceType.olRecursWeekly:
                    int weeks = (d.AddDays(-(int)d.DayOfWeek) - s.AddDays(-(int)s.DayOfWeek)).Days / 7;
                    return weeks % interval == 0 && (mask & Day(d)) != 0;
                case OlRecurrenceType.olRecursMonthly:
                    return months % interval == 0 && d.Day == Math.Min(dayOfMonth, DateTime.DaysInMonth(d.Year, d.Month));
                case OlRecurrenceType.olRecursMonthNth:
                    return (mask & Day(d)) != 0 && months % interval == 0 && d == NthDay(d.Year, d.Month);
                case OlRecurrenceType.olRecursYearly:
                    return (d.Year - s.Year) % interval == 0 && d.Month == monthOfYear
                        && d.Day == Math.Min(dayOfMonth, DateTime.DaysInMonth(d.Year, d.Month));
                // Types with no case here, such as Outlook's olRecursYearNth, give no dates at
                // all, where Outlook repeats on the nth weekday of a given month each year.
                default:
                    return false;
            }
        }

        /// <summary>The Instance-th day of the month (5 = the last) whose weekday is in DayOfWeekMask.</summary>
        DateTime NthDay(int year, int month)
        {
            DateTime found = DateTime.MinValue;
            int seen = 0;
            for (int day = 1; day <= DateTime.DaysInMonth(year, month); day++)
            {
                var d = new DateTime(year, month, day);
                if ((mask & Day(d)) == 0) continue;
                found = d;
                if (++seen == instance) break;
            }
            return seen == instance || instance == 5 ? found : DateTime.MinValue;
        }

        void Changed()
        {
            occurrences = null;
            exceptions.Clear();   // as in Outlook, changing the pattern drops the series' exceptions
        }

        void Apply() { owner.FollowPattern(patternStart, TimeOfDay(startTime), duration); }

        Exception Find(DateTime day) { return exceptions.Find(e => e.OriginalDate.Date == day); }

        void Insert(Exception ex)
        {
            int i = exceptions.FindIndex(e => e.OriginalDate > ex.OriginalDate);
            exceptions.Insert(i < 0 ? exceptions.Count : i, ex);
        }

        static OlDaysOfWeek Day(DateTime d) { return (OlDaysOfWeek)(1 << (int)d.DayOfWeek); }
        static TimeSpan TimeOfDay(DateTime d) { return new TimeSpan(d.Hour, d.Minute, d.Second); }

        static int InRange(int value, int min, int max)
        {
            if (value < min || value > max) throw Host.Error("The property value is out of range.");
            return value;
        }
    }

    public class Exceptions
    {
        readonly List<Exception> list;
        readonly object sync;

        internal Exceptions(List<Exception> list, object sync) { this.list = list; this.sync = sync; }

        public int Count { get { lock (sync) return list.Count; } }
        public Exception this[object index] { get { lock (sync) return list[Host.Index(index, list.Count)]; } }
    }

    /// <summary>An occurrence of a series that was changed or deleted (Outlook's own name for it).</summary>
    public class Exception
    {
        internal AppointmentItem Item;

        internal Exception(DateTime originalDate, AppointmentItem item) { OriginalDate = originalDate; Item = item; }

        public bool Deleted { get; internal set; }
        public DateTime OriginalDate { get; }

        public AppointmentItem AppointmentItem
        {
            get
            {
                if (Deleted) throw Host.NoOccurrence();
                return Item;
            }
        }
    }
}
