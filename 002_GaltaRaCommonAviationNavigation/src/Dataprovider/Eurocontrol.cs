/*
 * Builds a dated spreadsheet URL from the current UTC date, downloads that workbook next to the
 * running assembly, and parses its "FRA Points" sheet into FRA groups of waypoints held in FRAs.
 * The constructor does all of this: it finishes the URL and then calls loadXLSX, so creating an
 * instance blocks on the network and possibly on user dialogs. If the download or load fails, the
 * user is sent to a web page and asked repeatedly to place the file at the expected path until it
 * opens. The file at that path is deleted before the download and again after parsing, so only the
 * parsed FRAs remain.
 */
using GaltaRa.Common.Aviation.Navigation.Properties;
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;

namespace GaltaRa.Common.Aviation.Navigation.Dataprovider
{
    public class Eurocontrol
    {
        private string pathToExcelFile;
        /// <summary>
        /// Base folder URL; the constructor appends a year-month folder and a file name to it
        /// before loadXLSX reads it.
        /// </summary>
        private string base_eurocontrol_url = "https://www.eurocontrol.int/sites/default/files/";
        /// <summary>
        /// Captured once at construction; every date choice in the constructor uses this single
        /// value.
        /// </summary>
        private DateTime todayUTC = DateTime.UtcNow;
        /// <summary>
        /// Filled by loadXLSX, with one entry per distinct FRA name in the sheet.
        /// </summary>
        public List<FRA> FRAs = new();

        public Eurocontrol()
        {
            DateTime previousMonth = new();
            DateTime nextMonth = new();
            // Both neighbour months are built on day 24 with year rollover, so January gives
            // December of the previous year and December gives January of the next.
            if (todayUTC.Month > 1)
                previousMonth = new DateTime(todayUTC.Year, todayUTC.Month - 1, 24);
            else
                previousMonth = new DateTime(todayUTC.Year - 1, 12, 24);
            if (todayUTC.Month < 12)
                nextMonth = new DateTime(todayUTC.Year, todayUTC.Month + 1, 24);
            else
                nextMonth = new DateTime(todayUTC.Year + 1, 1, 24);

            // Before day 24 the folder is the previous month and the file names the current month;
            // from day 24 on, the folder is the current month and the file names the next month.
            // For example, on the 10th of March of year Y the folder is Y-02 with file month
            // march-Y, and on the 25th it is Y-03 with april-Y. From the 24th of December on, the
            // folder is Y-12 and the file is january of Y+1.
            if (todayUTC.Date.Day < 24)
            {
                if (todayUTC.Month == 1)
                    previousMonth = new DateTime(todayUTC.Year - 1, 12, 24);
                // The month number is padded to two digits, and the month name is lowercased and
                // uses the invariant culture, so the URL does not change with the machine's
                // locale.
                base_eurocontrol_url +=
                    $"{previousMonth.Year}-{previousMonth.Month.ToString().PadLeft(2, '0')}/eurocontrol-fra-points-24-{todayUTC.ToString("MMMM", CultureInfo.InvariantCulture).ToLower()}-{todayUTC.Year}.xlsx";
            }
            else if (todayUTC.Month != 12)
                base_eurocontrol_url +=
                    $"{todayUTC.Year}-{todayUTC.Month.ToString().PadLeft(2, '0')}/eurocontrol-fra-points-24-{nextMonth.ToString("MMMM", CultureInfo.InvariantCulture).ToLower()}-{todayUTC.Year}.xlsx";
            else
                base_eurocontrol_url += $"{todayUTC.Year}-{todayUTC.Month.ToString().PadLeft(2, '0')}/eurocontrol-fra-points-24-january-{todayUTC.Year + 1}.xlsx";
            // Must come after the URL is complete, because loadXLSX downloads from
            // base_eurocontrol_url.
            loadXLSX();
        }
        private void loadXLSX()
        {
            using WebClient client = new WebClient();

            // Removes any leftover copy, so the workbook opened below is either freshly downloaded
            // or placed there by the user.
            if (File.Exists(Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName!, Resources.EUROCONTROL_FRA_EXCEL)))
                File.Delete(Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName!, Resources.EUROCONTROL_FRA_EXCEL));

            // Stays null until a workbook opens; the retry loop in the catch block depends on
            // that.
            XLWorkbook? workbook = null;
            try
            {
                client.DownloadFile(base_eurocontrol_url, Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName!, Resources.EUROCONTROL_FRA_EXCEL));
                workbook = new XLWorkbook(Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName!, Resources.EUROCONTROL_FRA_EXCEL));
            }
            catch
            {
                System.Windows.MessageBox.Show("Error while downloading and loading the FRA Database from Eurocontrol.\n" +
                    "\nYour Defaut Browser will open now, please download the latest file from the Eurocontrol Website!\n(Excel file at the bottom of the page)");
                System.Diagnostics.Process.Start("https://www.eurocontrol.int/publication/free-route-airspace-fra-points-list-ecac-area");
                // Repeats the prompt until the file at the expected path opens; each failed open
                // is swallowed, and the loop ends only once a workbook loads.
                while (workbook == null)
                {
                    System.Windows.Forms.MessageBox.Show("Move the downloaded file to:\n\n" + Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName!, Resources.EUROCONTROL_FRA_EXCEL) + "\n\nClose this Window when done!");
                    try
                    {
                        workbook = new XLWorkbook(Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName!, Resources.EUROCONTROL_FRA_EXCEL));
                    }
                    catch { }
                }
            }

            // Single throws when the workbook has no sheet with this exact name, or more than one.
            var worksheet = workbook.Worksheets.Where(n => n.Name == "FRA Points").Single();

            int changeRecordColumn = 0;
            int fra_pointColumn = 0;
            int fra_NameColumn = 0;
            int fra_PointLatColumn = 0;
            int fra_PointLonColumn = 0;
            int fra_relevanceEnrouteColumn = 0;
            int fra_relevanceArrDepColumn = 0;
            int arrAirportColumn = 0;
            int depAirportColumn = 0;
            int levelAvailColumn = 0;
            // Header cells in row 1 are read left to right until the first empty cell. A missing
            // header leaves its column 0, and reading column 0 would throw.
            int yRowNumber = 1;
            int xColumnNumber = 1;
            while (worksheet.Cell(yRowNumber, xColumnNumber).Value.ToString() != "")
            {
                // Headers are lowercased before matching, so their case in the sheet does not
                // matter; unknown headers are ignored, and a repeated header keeps its rightmost
                // column.
                switch (worksheet.Cell(yRowNumber, xColumnNumber).Value.ToString().ToLower())
                {
                    case "change record":
                        changeRecordColumn = xColumnNumber;
                        break;
                    case "fra point":
                        fra_pointColumn = xColumnNumber;
                        break;
                    case "fra point latitude":
                        fra_PointLatColumn = xColumnNumber;
                        break;
                    case "fra point longitude":
                        fra_PointLonColumn = xColumnNumber;
                        break;
                    case "fra name":
                        fra_NameColumn = xColumnNumber;
                        break;
                    case "fra relevance en-route":
                        fra_relevanceEnrouteColumn = xColumnNumber;
                        break;
                    case "fra relevance arr/dep":
                        fra_relevanceArrDepColumn = xColumnNumber;
                        break;
                    case "arrival airport":
                        arrAirportColumn = xColumnNumber;
                        break;
                    case "departure airport":
                        depAirportColumn = xColumnNumber;
                        break;
                    case "level availability":
                        levelAvailColumn = xColumnNumber;
                        break;
                }
                xColumnNumber++;
            }
            // Data starts in row 2.
            yRowNumber++;

            // Reads until the first row whose FRA point cell is empty, so an empty row inside the
            // sheet ends the parse there.
            while (worksheet.Cell(yRowNumber, fra_pointColumn).Value.ToString() != "")
            {
                // Rows marked DEL are skipped before any of their other cells are read.
                if (worksheet.Cell(yRowNumber, changeRecordColumn).Value.ToString() == "DEL")
                {
                    yRowNumber++;
                    continue;
                }
                string fra_name = worksheet.Cell(yRowNumber, fra_NameColumn).Value.ToString();
                // Waypoints are grouped by exact FRA name. The group is created the first time a
                // name is seen, so the Single lookup below finds exactly one.
                if (FRAs.Where(n => n.Name == fra_name).Count() == 0)
                    FRAs.Add(new FRA()
                    {
                        Name = fra_name,
                    });
                FRA selectedFRA = FRAs.Where(n => n.Name == fra_name).Single();
                FRA_Waypoint waypoint = new FRA_Waypoint()
                {
                    Name = worksheet.Cell(yRowNumber, fra_pointColumn).Value.ToString(),
                };
                // Codes I, E, X and EX set the matching flags; any other value, including empty,
                // leaves all three false.
                switch (worksheet.Cell(yRowNumber, fra_relevanceEnrouteColumn).Value.ToString())
                {
                    case "I":
                        waypoint.Intermediate = true;
                        break;
                    case "E":
                        waypoint.Entry = true;
                        break;
                    case "X":
                        waypoint.Exit = true;
                        break;
                    case "EX":
                        waypoint.Entry = true;
                        waypoint.Exit = true;
                        break;
                }
                // Codes A, D and AD set the flags; any other value leaves both false, and then no
                // airport list is read below.
                switch (worksheet.Cell(yRowNumber, fra_relevanceArrDepColumn).Value.ToString())
                {
                    case "A":
                        waypoint.Arrival = true;
                        break;
                    case "D":
                        waypoint.Departure = true;
                        break;
                    case "AD":
                        waypoint.Arrival = true;
                        waypoint.Departure = true;
                        break;
                }
                // An airport cell is read only when its flag is set. Semicolons and commas both
                // separate codes, empty pieces are dropped and each code is trimmed, so "AAAA;
                // BBBB" gives AAAA and BBBB.
                if (waypoint.Arrival)
                    foreach (string arrAirport in worksheet.Cell(yRowNumber, arrAirportColumn).Value.ToString().Replace(";", ",").Split(','))
                        if (arrAirport != "")
                            waypoint.ArrivalAirports.Add(arrAirport.Trim());
                if (waypoint.Departure)
                    foreach (string depAirport in worksheet.Cell(yRowNumber, depAirportColumn).Value.ToString().Replace(";", ",").Split(','))
                        if (depAirport != "")
                            waypoint.DepartureAirports.Add(depAirport.Trim());
                // A value without '/' makes First and Last the same piece, so the minimum and
                // maximum come out equal. Flight levels are multiplied by 100 and FT values are
                // taken as written: "FL095/FL245" gives 9500 and 24500.
                var minMaxAlt = worksheet.Cell(yRowNumber, levelAvailColumn).Value.ToString().Split('/');
                var altMin = minMaxAlt.First().Trim();
                var altMax = minMaxAlt.Last().Trim();
                if (altMin == "GND")
                    waypoint.MinAltitude = 0;
                else
                {
                    // Any other format, or a number that does not parse, is swallowed and leaves
                    // MinAltitude at 0.
                    try
                    {
                        if (altMin.Contains("FL"))
                            waypoint.MinAltitude = Convert.ToInt32(altMin.Replace("FL", "")) * 100;
                        else if (altMin.Contains("FT"))
                            waypoint.MinAltitude = Convert.ToInt32(altMin.Replace("FT", ""));
                    }
                    catch { }
                }
                // UNL maps to 99999; as with the minimum, an unparsable maximum leaves MaxAltitude
                // at 0.
                if (altMax == "UNL")
                    waypoint.MaxAltitude = 99999;
                else
                {
                    try
                    {
                        if (altMax.Contains("FL"))
                            waypoint.MaxAltitude = Convert.ToInt32(altMax.Replace("FL", "")) * 100;
                        else if (altMax.Contains("FT"))
                            waypoint.MaxAltitude = Convert.ToInt32(altMax.Replace("FT", ""));
                    }
                    catch { }
                }



                // The first character is the hemisphere, then degrees, minutes and seconds:
                // N404519 is 40°45'19" and E0183830 is 18°38'30".
                string XLAT = worksheet.Cell(yRowNumber, fra_PointLatColumn).Value.ToString();
                string XDIR = XLAT.Substring(0, 1);
                string XRAW = XLAT.Substring(1);
                // Degrees take two digits and minutes two, and the rest is seconds, parsed with
                // the invariant culture so a decimal point works on any locale: N404519 gives 40 +
                // 45/60 + 19/3600 ≈ 40.7553. Any hemisphere letter other than N makes the latitude
                // negative.
                double XDEG = int.Parse(XRAW.Substring(0, 2)) + int.Parse(XRAW.Substring(2, 2)) / 60.0 + double.Parse(XRAW.Substring(4), CultureInfo.InvariantCulture) / 3600;
                if (XDIR == "N")
                    waypoint.Latitude = XDEG;
                else
                    waypoint.Latitude = XDEG * -1;

                string XLON = worksheet.Cell(yRowNumber, fra_PointLonColumn).Value.ToString();
                string YDIR = XLON.Substring(0, 1);
                XRAW = XLON.Substring(1);
                // Longitude has three degree digits, so minutes start at index 3 and seconds at 5:
                // E0183830 gives ≈ 18.6417. Any letter other than E makes it negative.
                XDEG = int.Parse(XRAW.Substring(0, 3)) + int.Parse(XRAW.Substring(3, 2)) / 60.0 + double.Parse(XRAW.Substring(5), CultureInfo.InvariantCulture) / 3600;
                if (YDIR == "E")
                    waypoint.Longitude = XDEG;
                else
                    waypoint.Longitude = XDEG * -1;

                selectedFRA.Waypoints.Add(waypoint);

                yRowNumber++;
            }
            // The workbook is disposed and the file deleted, whether it was downloaded or placed
            // by the user.
            workbook.Dispose();
            if (File.Exists(Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName!, Resources.EUROCONTROL_FRA_EXCEL)))
                File.Delete(Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName!, Resources.EUROCONTROL_FRA_EXCEL));
        }
    }
}
