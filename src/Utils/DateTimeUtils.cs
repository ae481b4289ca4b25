/*
 * Formats dates as Russian text for the interface. getUpdated turns a time into a relative phrase,
 * picking the largest unit that fits and the matching noun form. getRelativeDay names today,
 * tomorrow or yesterday. getDayMonth and getDayOfWeek give a day with a genitive month name and a
 * two-letter weekday, and getPartOfDay splits the day into day and night. getUpdated and
 * getRelativeDay both measure from the current local time minus one hour.
 */
using System;
using System.Text;

namespace LORROLIO.Utils
{
    class DateTimeUtils
    {
        public static string getUpdated(DateTime date)
        {
            DateTime defaultDate = new DateTime(1800, 1, 1);
            // 1 January 1800 is the default date Entry sets, and it returns the not-updated text.
            if (date.Equals(defaultDate))
                return "Не обновлялось";

            StringBuilder builder = new StringBuilder();
            builder.Append("Обновлено ");
            DateTime now = DateTime.Now.AddHours(-1);
            TimeSpan span = now - date;

            // Anything over 30 days gives one fixed phrase, so the weeks below are at most 4 (30 /
            // 7 = 4).
            if (span.TotalDays > 30)
            {
                builder.Append("более месяца назад");
                return builder.ToString();
            }

            int days = (int)span.TotalDays;

            // Days 7 to 30 become whole weeks: 20 days gives 2 and "2 недели".
            int weeks = days / 7;
            if (weeks > 0)
            {
                builder.Append(weeks);
                if (weeks == 1)
                    builder.Append(" неделю");
                else
                    builder.Append(" недели");
                builder.Append(" назад");
                return builder.ToString();
            }


            if (days != 0)
            {
                builder.Append(days);
                // Only 1 to 6 days reach this point: 1 gives "день", 2 to 4 give "дня", and 5 and
                // 6 give "дней".
                if (days == 1)
                    builder.Append(" день");
                else if (days < 5)
                    builder.Append(" дня");
                else
                    builder.Append(" дней");
                builder.Append(" назад");
                return builder.ToString();
            }

            // For a span under one day, the hours here run from 1 to 23 when nonzero.
            int hours = (int)span.TotalHours;

            if (hours != 0)
            {
                builder.Append(hours);
                // The last digit picks the Russian form: 1 gives "час", 2 to 4 give "часа", the
                // rest and 11 to 14 give "часов". For example, 21 gives "21 час" and 23 gives "23 часа".
                hours = (hours > 10 && hours < 15) ? 5 : hours % 10;
                if (hours == 1)
                    builder.Append(" час");
                else if (hours < 5)
                    builder.Append(" часа");
                else
                    builder.Append(" часов");
                builder.Append(" назад");
                return builder.ToString();
            }

            int minutes = (int)span.TotalMinutes;
            // Less than one minute appends the just-now phrase with no count.
            if (minutes == 0)
            {
                builder.Append(" только что");
            }
            else
            {
                builder.Append(minutes);
                // Same last-digit rule as hours: 31 gives "минуту", 42 gives "минуты" and 12 gives "минут".
                minutes = (minutes > 10 && minutes < 15) ? 5 : minutes % 10;
                if (minutes == 1)
                    builder.Append(" минуту");
                else if (minutes < 5)
                    builder.Append(" минуты");
                else
                    builder.Append(" минут");
                builder.Append(" назад");
            }
            return builder.ToString();
        }

        public static PartOfDay getPartOfDay(DateTime date)
        {
            TimeSpan time = date.TimeOfDay;
            // Strictly after 18:00 or before 06:00 is night, so exactly 18:00:00 and 06:00:00 both
            // count as day.
            if (time.TotalHours > 18 || time.TotalHours < 6) return PartOfDay.Night;
            return PartOfDay.Day;
        }


        public static string getRelativeDay(DateTime date)
        {
            DateTime now = DateTime.Now.AddHours(-1);

            // Any date outside the shifted current month and year gives "", so yesterday across a
            // month boundary is not named.
            if ((now.Month != date.Month) || (now.Year != date.Year))
                return "";

            // The difference is now minus date: 0 is today, -1 means the date is the next day, and
            // 1 the previous day. For example, now on the 5th and a date on the 4th give 1 and
            // "Вчера".
            switch (now.Day - date.Day)
            {
                case 0:
                    return "Сегодня";
                case -1:
                    return "Завтра";
                case 1:
                    return "Вчера";
            }

            return "";
        }

        public static string getDayMonth(DateTime date)
        {
            // For example, 3 March gives "3 марта"; Month is always 1 to 12, so the final return
            // is not reached.
            StringBuilder builder = new StringBuilder(date.Day.ToString());
            switch (date.Month)
            {
                case 1:
                    return builder.Append(" января").ToString();
                case 2:
                    return builder.Append(" февраля").ToString();
                case 3:
                    return builder.Append(" марта").ToString();
                case 4:
                    return builder.Append(" апреля").ToString();
                case 5:
                    return builder.Append(" мая").ToString();
                case 6:
                    return builder.Append(" июня").ToString();
                case 7:
                    return builder.Append(" июля").ToString();
                case 8:
                    return builder.Append(" августа").ToString();
                case 9:
                    return builder.Append(" сентября").ToString();
                case 10:
                    return builder.Append(" октября").ToString();
                case 11:
                    return builder.Append(" ноября").ToString();
                case 12:
                    return builder.Append(" декабря").ToString();
            }
            return "";
        }

        public static string getDayOfWeek(DateTime date)
        {
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return "пн";
                case DayOfWeek.Tuesday:
                    return "вт";
                case DayOfWeek.Wednesday:
                    return "ср";
                case DayOfWeek.Thursday:
                    return "чт";
                case DayOfWeek.Friday:
                    return "пт";
                case DayOfWeek.Saturday:
                    return "сб";
                case DayOfWeek.Sunday:
                    return "вс";
            }
            return "";
        }

        public enum PartOfDay
        {
            Day,
            Night
        };
    }
}
