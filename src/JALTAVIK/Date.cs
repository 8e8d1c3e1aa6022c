/*
 * Represents a calendar date at one of three granularities (year and month, year-month-day, or
 * year and quarter) and supports stepping, comparison, formatting and parsing. Ordering and
 * equality are both derived from one integer key built by GetHashCode. next() moves forward one
 * unit of the instance's own kind, and distance() repeats it until two dates match. Static helpers
 * give month lengths with leap-year rules, turn month names into numbers, and build Dates from
 * file names like "2019_07_15" or from text like "March 5, 2019".
 */
using System;
using System.Linq;

namespace JALTAVIK {
    class Date : IComparable {

        private int year, month, day;
        private Quarter quarter;
        /// <summary>
        /// Fields that the instance's kind does not use keep their defaults: a YearMonth date keeps
        /// day 0, a quarter date keeps month and day 0, and a day date keeps quarter q1.
        /// </summary>
        private DateType dateType;
        /// <summary>
        /// The values 0..3 are in chronological order, which previous() relies on when it subtracts
        /// one from Q.
        /// </summary>
        public enum Quarter { q1 = 0, q2 = 1, q3 = 2, q4 = 3 }
        public enum DateType { YearMonth = 0, YearMonthDay = 1, YearQuarter = 2 }

        /// <summary>
        /// Only this constructor checks ranges, so 2019-02-29 is rejected while 2020-02-29 is
        /// accepted.
        /// </summary>
        public Date(int year, int month, int day) {


            this.dateType = DateType.YearMonthDay;
            // Month is checked before day because getLengthOfMonth throws on a month outside
            // 1..12.
            if (month > 12 || month < 1) {
                throw new ArgumentException("Date(int, int, int): illegal month");
            } else if (day > getLengthOfMonth(month, year) || day < 1) {
                throw new ArgumentException("Date(int, int, int): illegal day");
            }

            this.year = year;
            this.month = month;
            this.day = day;
        }

        public Date(int year, Quarter quarter) {
            this.dateType = DateType.YearQuarter;
            this.year = year;
            this.quarter = quarter;
        }

        /// <summary>
        /// There is no range check here, so a month such as 13 is stored as given.
        /// </summary>
        public Date(int year, int month) {
            this.dateType = DateType.YearMonth;
            this.year = year;
            this.month = month;
        }

        /// <summary>
        /// This uses the private constructor, which never sets dateType, so the sentinel gets the
        /// default YearMonth kind with year and month of -1.
        /// </summary>
        private static Date _NOT_A_DATE = new Date();
        private Date() {
            year = -1;
            month = -1;
            day = -1;
        }

        public static Date NOT_A_DATE { get { return _NOT_A_DATE; } }
        /// <summary>
        /// Produces underscore-separated text such as "2019_03", "2019_q3" or "2019_03_05", the
        /// same shape that fromFileName parses for the month and day kinds.
        /// </summary>
        public override string ToString() {
            if (dateType == DateType.YearMonth) {
                return pad(Year, 4) + "_" + pad(Month, 2);
            } else if (dateType == DateType.YearQuarter) {
                return pad(Year, 4) + "_" + Q;
            } else {
                return pad(Year, 4) + "_" + pad(Month, 2) + "_" + pad(Day, 2);
            }
        }

        public string ToStringSpreadsheet() {
            if (dateType == DateType.YearMonth) {
                return pad(Year, 4) + "/" + pad(Month, 2);
            } else if (dateType == DateType.YearQuarter) {
                return pad(Year, 4) + "/" + Q;
            } else {
                return pad(Year, 4) + "/" + pad(Month, 2) + "/" + pad(Day, 2);
            }
        }

        /// <summary>
        /// Left-pads with zeros to at least length characters and returns longer numbers unchanged,
        /// so pad(7, 2) is "07" and pad(12345, 4) is "12345".
        /// </summary>
        public static string pad(int number, int length) {
            string s = number.ToString();
            int difference = length - s.Length;
            for (int i = 0; i < difference; i++) {
                s = "0" + s;
            }
            return s;
        }

        #region properties
        public DateType TypeOfDate {
            get { return this.dateType; }
        }

        public int Day {
            get {
                // Only the YearMonth kind throws; a quarter date returns its unset day of 0.
                if (dateType == DateType.YearMonth) {
                    throw new AccessViolationException("Date.Day: this instance does not contain a Day value");
                }
                return day;
            }
        }

        public Quarter Q {
            get {
                return quarter;
            }
        }

        public int Month {
            get { return month; }
        }

        public int Year {
            get { return year; }
        }
        #endregion

        /// <summary>
        /// A day date steps across month and year ends, so 2019-01-31 becomes 2019-02-01 and
        /// 2019-12-31 becomes 2020-01-01. Quarter q4 wraps to q1 of the next year.
        /// </summary>
        public Date next() {
            int newYear;
            int newMonth;

            if (dateType == DateType.YearMonth) {
                if (Month == 12) {
                    newMonth = 1;
                    newYear = Year + 1;
                } else {
                    newMonth = Month + 1;
                    newYear = Year;
                }
                return new Date(newYear, newMonth);
            } else if (dateType == DateType.YearQuarter) {
                Quarter newQuarter;
                newYear = Year;
                if (Q == Quarter.q1) {
                    newQuarter = Quarter.q2;
                } else if (Q == Quarter.q2) {
                    newQuarter = Quarter.q3;
                } else if (Q == Quarter.q3) {
                    newQuarter = Quarter.q4;
                } else {
                    newQuarter = Quarter.q1;
                    newYear = Year + 1;
                }
                return new Date(newYear, newQuarter);
            }

            int newDay;
            // Comparing against the current month's length handles leap years, so 2020-02-28 steps
            // to 2020-02-29 and 2019-02-28 steps to 2019-03-01.
            if (Day == getLengthOfMonth()) {
                newDay = 1;
                newMonth = Month + 1;
            } else {
                newDay = Day + 1;
                newMonth = Month;
            }

            // Month 13 only comes from stepping past December 31.
            if (newMonth == 13) {
                newMonth = 1;
                newYear = Year + 1;
            } else {
                newYear = Year;
            }

            return new Date(newYear, newMonth, newDay);
        }

        /// <summary>
        /// Returns a new Date of the same kind one step earlier, rolling back the month, quarter or
        /// year as needed.
        /// </summary>
        public Date previous() {
            int newYear;
            int newMonth;

            if (dateType == DateType.YearMonth) {
                if (Month == 1) {
                    newMonth = 12;
                    newYear = Year - 1;
                } else {
                    newMonth = Month - 1;
                    newYear = Year;
                }
                return new Date(newYear, newMonth);
            } else if (dateType == DateType.YearQuarter) {
                if (Q == Quarter.q1) {
                    return new Date(Year - 1, Quarter.q4);
                }
                // Enum subtraction gives the previous quarter; q1 is handled above because q1 - 1
                // is not a defined quarter.
                return new Date(Year, Q - 1);
            }

            // Maps the current month to the one before it: month 3 gives (13 % 12) + 1 = 2, and
            // month 1 gives (11 % 12) + 1 = 12. The current year is passed, and that only matters
            // for February, which comes before March in the same year.
            int lastMonthLength = getLengthOfMonth(((this.month + 10) % 12) + 1, this.year);
            int newDay;
            // For example, 2020-03-01 steps back to 2020-02-29, and 2019-01-01 reaches month 0
            // below and becomes 2018-12-31.
            if (this.Day == 1) {
                newDay = lastMonthLength;
                newMonth = Month - 1;
            } else {
                newDay = Day - 1;
                newMonth = Month;
            }

            if (newMonth == 0) {
                newMonth = 12;
                newYear = Year - 1;
            } else {
                newYear = Year;
            }

            return new Date(newYear, newMonth, newDay);
        }


        public string MonthString {
            get {
                switch (Month) {
                    case (1): { return "January"; }
                    case (2): { return "February"; }
                    case (3): { return "March"; }
                    case (4): { return "April"; }
                    case (5): { return "May"; }
                    case (6): { return "June"; }
                    case (7): { return "July"; }
                    case (8): { return "August"; }
                    case (9): { return "September"; }
                    case (10): { return "October"; }
                    case (11): { return "November"; }
                    case (12): { return "December"; }
                    // A month outside 1..12, such as the 0 held by quarter dates, gives an empty
                    // string.
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Examples: "March 2019", "2019, q3 (July - September)" and "March 5, 2019".
        /// </summary>
        public string ForDisplay {
            get {
                if (this.dateType == DateType.YearMonth) {
                    return this.MonthString + " " + Year;
                } else if (this.dateType == DateType.YearQuarter) {
                    if (Q == Quarter.q1) {
                        return year + ", q1 (January - March)";
                    } else if (Q == Quarter.q2) {
                        return year + ", q2 (April - June)";
                    } else if (Q == Quarter.q3) {
                        return year + ", q3 (July - September)";
                    } else {
                        return year + ", q4 (October - December)";
                    }
                } else {
                    return this.MonthString + " " + this.Day + ", " + Year;
                }
            }
        }

        /// <summary>
        /// Counts the calls to next() needed to get from the earlier date to the later one. From
        /// 2019_01 to 2019_04 gives 3, equal dates give 0, and the order of the two dates does not
        /// change the result.
        /// </summary>
        public int distance(Date date) {
            Date earlier;
            Date later;

            if (isBefore(date)) {
                earlier = this;
                later = date;
            } else {
                earlier = date;
                later = this;
            }

            int distance = 0;
            while (!earlier.Equals(later)) {
                earlier = earlier.next();
                distance++;
            }

            return distance;
        }

        /// <summary>
        /// Ordering compares the keys from GetHashCode, so it is chronological within one kind, and
        /// across kinds it follows the key layout described there.
        /// </summary>
        public bool isAfter(Date date) {
            return this.GetHashCode() > date.GetHashCode();
        }

        public bool isBefore(Date date) {
            return this.GetHashCode() < date.GetHashCode();
        }

        /// <summary>
        /// Encodes the date as year*10000 + month*100 + day, so 2019-03-05 gives 20190305 and March
        /// 2019 gives 20190300. A quarter uses its first month and then subtracts one, so 2019 q3
        /// gives 20190700 - 1 = 20190699. This puts a quarter just before the month it starts with,
        /// and a month just before its first day.
        /// </summary>
        public override int GetHashCode() {
            if (this.dateType == DateType.YearMonth) {
                return (Year * 10000) + (Month * 100);
            } else if (this.dateType == DateType.YearQuarter) {
                int m = 0;
                if (this.Q == Quarter.q1) {
                    m = 1;
                } else if (this.Q == Quarter.q2) {
                    m = 4;
                } else if (this.Q == Quarter.q3) {
                    m = 7;
                } else if (this.Q == Quarter.q4) {
                    m = 10;
                }
                return (this.year * 10000) + (m * 100) - 1;
            } else {
                return (Year * 10000) + (Month * 100) + Day;
            }
        }

        /// <summary>
        /// Any two Date objects with the same key are equal, whatever their kinds; null and
        /// non-Date objects never are.
        /// </summary>
        public override bool Equals(object compare) {
            if (compare == null || !compare.GetType().Equals(this.GetType())) {
                return false;
            }

            return this.GetHashCode() == compare.GetHashCode();
        }

        public int getLengthOfMonth() {
            return getLengthOfMonth(Month, Year);
        }

        /// <summary>
        /// February follows the Gregorian rule: a year divisible by 4 gets 29 days unless it is a
        /// century year not divisible by 400, so 2000 gives 29 and 1900 gives 28.
        /// </summary>
        public static int getLengthOfMonth(int month, int year) {
            switch (month) {
                case (1): { //January
                        return 31;
                    }
                case (2): { //February
                        if (year % 4 == 0) {
                            if(year % 100 == 0 && year % 400 != 0){
                                return 28; //not a leap year
                            } else{
                                return 29;
                            }
                        } else {
                            return 28;
                        }
                    }
                case (3): { //March
                        return 31;
                    }
                case (4): { //April
                        return 30;
                    }
                case (5): { //May
                        return 31;
                    }
                case (6): { //June
                        return 30;
                    }
                case (7): { //July
                        return 31;
                    }
                case (8): { //August
                        return 31;
                    }
                case (9): { //September
                        return 30;
                    }
                case (10): { //October
                        return 31;
                    }
                case (11): { //November
                        return 30;
                    }
                case (12): { //December
                        return 31;
                    }
                default:
                    throw new ArgumentException("Date.getLengthOfMonth(int, int): month is invalid");
            }
        }

        /// <summary>
        /// Lower-cases the input and matches on the first three letters, so "SEPT", "September" and
        /// "sep" all give 9; anything else throws ArgumentException.
        /// </summary>
        public static int getMonthIndex(string month) {

            month = month.ToLower();

            if (month.StartsWith("jan")) {
                return 1;
            } else if (month.StartsWith("feb")) {
                return 2;
            } else if (month.StartsWith("mar")) {
                return 3;
            } else if (month.StartsWith("apr")) {
                return 4;
            } else if (month.StartsWith("may")) {
                return 5;
            } else if (month.StartsWith("jun")) {
                return 6;
            } else if (month.StartsWith("jul")) {
                return 7;
            } else if (month.StartsWith("aug")) {
                return 8;
            } else if (month.StartsWith("sep")) {
                return 9;
            } else if (month.StartsWith("oct")) {
                return 10;
            } else if (month.StartsWith("nov")) {
                return 11;
            } else if (month.StartsWith("dec")) {
                return 12;
            } else {
                throw new ArgumentException("getMonthIndex(string month): unrecognized month");
            }
        }

        /// <summary>
        /// Keeps only the last backslash-separated segment, drops everything from the first dot,
        /// then splits on underscores, so "C:\data\2019_07_15.asc" becomes "2019_07_15" and then
        /// Date(2019, 7, 15).
        /// </summary>
        public static Date fromFileName(string fileName) {

            char[] dot = new char[] { '.' };
            char[] slash = new char[] { '\\' };
            char[] dash = new char[] { '_' };

            //remove directory and file extension
            if (fileName.Contains("\\")) {
                string[] slashSplit = fileName.Split(slash);
                fileName = slashSplit[slashSplit.Length - 1];
            }

            fileName = fileName.Split(dot)[0];

            string[] parts = fileName.Split(dash);
            int year, month, day;

            try {
                year = int.Parse(parts[0]);
                month = int.Parse(parts[1]);
                if (parts.Length == 2) {
                    return new Date(year, month);
                } else {
                    day = int.Parse(parts[2]);
                }

            } catch {
                // Numbers that fail to parse, or fewer than two parts, return null instead of
                // throwing.
                return null;
            }


            // This constructor runs outside the try, so an out-of-range month or day throws
            // ArgumentException instead of returning null.
            return new Date(year, month, day);
        }

        /// <summary>
        /// compares this to another Date
        /// if the dates are equal, returns 0
        /// if this is after the parameter, returns 1
        /// otherwise, returns -1
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        int IComparable.CompareTo(object obj) {
            // Null or a non-Date counts as smaller than this date.
            if (obj == null || obj.GetType() != this.GetType()) {
                return 1;
            }
            if (this.Equals(obj)) {
                return 0;
            }
            Date date = (Date)obj;
            // Uses the same key as Equals, so the three results agree with Equals and isAfter.
            if (this.isAfter(date)) {
                return 1;
            }
            //otherwise, return -1
            return -1;

        }


        /// <summary>
        /// creates a new date object from the string, which is in this format:
        /// [Month Name] [day of month], [year]
        /// </summary>
        /// <param name="readable"></param>
        /// <returns></returns>
        public static Date fromReadable(string readable) {
            char[] splitAt = new char[] { ' ', ',' };
            // Spaces and commas both separate pieces and empty pieces are dropped, so "March 5,
            // 2019" gives ["March", "5", "2019"].
            string[] components = readable.Split(splitAt, StringSplitOptions.RemoveEmptyEntries);
            int year;
            int month;
            int day;
            try {
                year = int.Parse(components[2]);
                month = getMonthIndex(components[0]);
                day = int.Parse(components[1]);
            } catch {
                // Missing pieces, bad numbers and unknown month names all end up as this one
                // ArgumentException.
                throw new ArgumentException("unrecognized date format");
            }

            // Range checks happen here, outside the try, and also throw ArgumentException.
            return new Date(year, month, day);
        }

    }
}
