/*
 * Turns a fixed Unix timestamp into a day-month-year string and shows it in txtDate when the login
 * button is clicked. The click handler builds a DateTime from the epoch. In a leap year after
 * February, it moves a fixed month and day back by one day, using the month-length fields when the
 * day would fall into the previous month. In any other year, it formats the timestamp's own day
 * and month.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BeldaRen
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        // <summary>
        // Enums For dates conversion
        // </summary>
        enum MonthsSerial
        {
            /// <summary>
            /// Jan starts at 1 so each member's value matches the month number DateTime uses,
            /// letting the switch compare them directly with the int month.
            /// </summary>
            Jan = 1,
            Feb,
            Mar,
            Apr,
            May,
            Jun,
            Jul,
            Aug,
            Sep,
            Oct,
            Nov,
            Dec
        }
        /// <summary>
        /// Day counts per month, read by the switch when the day before the 1st falls in the
        /// previous month; FebDays holds 29 because that switch only runs in leap years.
        /// </summary>
        int JanDays = 31;
        int FebDays = 29;
        int MarDays = 31;
        int AprDays = 30;
        int MayDays = 31;
        int JunDays = 30;
        int JulDays = 31;
        int AugDays = 31;
        int SepDays = 30;
        int OctDays = 31;
        int NovDays = 30;
        int DecDays = 3;
        /// <summary>
        /// Loads the page's XAML-defined content.
        /// </summary>
        public MainPage()
        {
            try
            {
                InitializeComponent();
            }
            catch
            {

            }
        }
        private void btnLogin_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The timestamp is parsed as seconds and added to the Unix epoch, midnight on 1
                // January 1970.
                double unixTime = Convert.ToDouble("1583114704");
                DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                // Convert unix time to seconds.
                dateTime = dateTime.AddSeconds(unixTime);

                var time = string.Format("{0:dd-MM-yyyy, dddd} {1:hh:mm tt}", dateTime, dateTime);

                // To Convert Days
                // To Find leap year
                int year = dateTime.Year;
                // Month and day are fixed values, not taken from dateTime; only the year comes
                // from the timestamp.
                int month = 3;
                int day = 2;
                int totaldaysincurrentmonth;
                DateTime.IsLeapYear(year);
                // The shift runs only for leap years after February, so a 29-day February is
                // correct when March rolls back.
                if (DateTime.IsLeapYear(year) && month > 2)
                {
                    totaldaysincurrentmonth = DateTime.DaysInMonth(year, month);
                    // Day 1 rolls back to the last day of the previous month; with month 4, day
                    // becomes MarDays, 31, and month is written as 3.
                    if (day == 1)
                    {
                        switch (month)
                        {
                            case (int)MonthsSerial.Mar:
                                day = FebDays;
                                break;
                            case (int)MonthsSerial.Apr:
                                day = MarDays;
                                break;
                            case (int)MonthsSerial.May:
                                day = AprDays;
                                break;
                            case (int)MonthsSerial.Jun:
                                day = MayDays;
                                break;
                            case (int)MonthsSerial.Jul:
                                day = JunDays;
                                break;
                            case (int)MonthsSerial.Aug:
                                day = JulDays;
                                break;
                            case (int)MonthsSerial.Sep:
                                day = AugDays;
                                break;
                            case (int)MonthsSerial.Oct:
                                day = SepDays;
                                break;
                            case (int)MonthsSerial.Nov:
                                day = OctDays;
                                break;
                            case (int)MonthsSerial.Dec:
                                day = NovDays;
                                break;
                        }

                        // The numbers form a custom format string; digits and hyphens are not
                        // format specifiers, so ToString returns them unchanged, such as 31-3-
                        // followed by the year.
                        string data = dateTime.ToString(Convert.ToString(day) + "-" + Convert.ToString(month - 1) + "-" + Convert.ToString(year));
                        string time1 = dateTime.ToString("hh:mm tt");
                        txtDate.Text = data;
                    }
                    else
                    {
                        // With the fixed day 2 and month 3, this branch produces 1-3- followed by
                        // the year.
                        string data = dateTime.ToString(Convert.ToString(day - 1) + "-" + Convert.ToString(month) + "-" + Convert.ToString(year));

                        string time1 = dateTime.ToString("hh:mm tt");
                        txtDate.Text = data;
                    }
                }
                else
                {
                    // Here dd and MM are real specifiers filled from dateTime, while the year is
                    // added as literal digits.
                    string data = dateTime.ToString("dd-MM-" + Convert.ToString(year));

                    string time1 = dateTime.ToString("hh:mm tt");
                    txtDate.Text = data;
                }
            }
            catch
            {

            }

        }
    }
}
