/*
 * Runs the export path end to end. It builds a DEM and two quarterly stage files with ncgen and
 * calls MainForm's private loaders by reflection. Each quarter's stage minus DEM becomes the
 * exported series, written with NetCDF.writeVariable. Each file is then read back, and every day
 * and cell is compared with closed-form expectations. The series function also gets the last day's
 * map of the previous quarter, so a days-since-dry count can run on from q1 into q2. The test also
 * checks that the export leaves no netCDF handle open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JALTAVIK;
using Xunit;

namespace DorviRa.Tests
{
    /// <summary>
    /// Exports two daily quarters of 2008 (91 days each) over the DEM 1, 2, 3, 4 the way
    /// export_Click does. Cell (0, 0) is wet but dry on day 10 of q2, (1, 0) always dry,
    /// (0, 1) dry on the first day of q1 only, (1, 1) fill value.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// 2008 is a leap year, so January to March and April to June both have 91 days.
        /// </summary>
        private const int DAYS = 91;

        /// <summary>
        /// Cells are numbered in file order, column fastest: 0 is [0,0], 1 is [1,0], 2 is [0,1] and
        /// 3 is [1,1]. With DEM value cell + 1, a stage of 1 at cell 0 gives depth 0, and a stage
        /// of 2 at cell 2 gives depth -1.
        /// </summary>
        private static float StageAt(int quarter, int day, int cell)
        {
            switch (cell)
            {
                case 0: return quarter == 2 && day == 10 ? 1 : 10;
                case 1: return 1;
                case 2: return quarter == 1 && day == 0 ? 2 : 4;
                default: return -9999;
            }
        }

        private static float DaysSinceDryAt(int quarter, int day, int cell)
        {
            switch (cell)
            {
                // NaN until the first dry day has been seen.
                case 0: return quarter == 2 && day >= 10 ? day - 10 : float.NaN;
                case 1: return 0;
                // The only dry day is q1 day 0, so q2 day 0 counts 91.
                case 2: return quarter == 1 ? day : DAYS + day;
                default: return float.NaN;
            }
        }

        /// <summary>netCDF hands out the lowest free id, so it changes while a file is left open.</summary>
        private static int FreeNcid(string path)
        {
            int ncid;
            NetCDF.nc_open(path, NetCDF.cmode.NC_NOWRITE, out ncid);
            NetCDF.nc_close(ncid);
            return ncid;
        }

        private static void Export(string seriesName, Func<TimeSeries, GeoMap, TimeSeries> series, string suffix, Func<int, int, int, float> expected)
        {
            string folder = Grids.NewFolder();
            string export = Directory.CreateDirectory(Path.Combine(folder, "export")).FullName;
            string demFile = Grids.Dem(folder, "dem.nc", "1, 2, 3, 4");
            for (int q = 1; q <= 2; q++)
            {
                // Stage values are in (time, y, x) order: index i is day i / 4 and cell i % 4.
                string values = string.Join(", ", Enumerable.Range(0, DAYS * 4).Select(i => StageAt(q, i / 4, i % 4)));
                Grids.Stage(folder, "2008_q" + q + ".nc", q == 1 ? "2008-01-01" : "2008-04-01", string.Join(", ", Enumerable.Range(0, DAYS)), values);
            }

            int freeNcid = FreeNcid(demFile);
            using (MainForm form = new MainForm())
            using (Progress p = new Progress(false))
            {
                // Invokes a non-public instance method of the form by name.
                Func<string, object[], object> call = (name, args) => typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
                GeoMap dem = (GeoMap)call("getDem", new object[] { folder, p });
                GeoMap lastDay = null;
                for (Date d = new Date(2008, Date.Quarter.q1); !d.isAfter(new Date(2008, Date.Quarter.q2)); d = d.next())
                {
                    // Stage minus DEM gives depth; lastDay is null for the first quarter.
                    TimeSeries ts = series((TimeSeries)call("getStageSeries", new object[] { folder, p, d }) - dem, lastDay);
                    lastDay = ts.getMap(ts.EndDate);
                    int ncid;
                    // The name must match the "2008_q1" form that the read-back below opens.
                    NetCDF.nc_create(Path.Combine(export, d.Year + "_" + d.Q + suffix), NetCDF.cmode.NC_NOWRITE, out ncid);
                    // The first series date becomes the file's time origin.
                    NetCDF.writeVariable(ncid, seriesName, ts.getMapArray(), ts.getDates()[0]);
                    Assert.Equal(0, NetCDF.nc_close(ncid));
                }
            }
            // The DEM and stage files read for the export are closed again.
            Assert.Equal(freeNcid, FreeNcid(demFile));

            for (int q = 1; q <= 2; q++)
            {
                int ncid;
                Assert.Equal(0, NetCDF.nc_open(Path.Combine(export, "2008_q" + q + suffix), NetCDF.cmode.NC_NOWRITE, out ncid));
                List<Date> dates = NetCDF.getDates(ncid);
                float[,,] data = NetCDF.readVariable3D(ncid, seriesName);
                NetCDF.nc_close(ncid);
                Assert.Equal(DAYS, dates.Count);
                Assert.Equal(new Date(2008, q == 1 ? 1 : 4, 1), dates[0]);
                Assert.Equal(new Date(2008, q == 1 ? 3 : 6, q == 1 ? 31 : 30), dates[DAYS - 1]);
                for (int day = 0; day < DAYS; day++)
                {
                    for (int cell = 0; cell < 4; cell++)
                    {
                        // cell % 2 is the column and cell / 2 the row, undoing the numbering used
                        // by StageAt.
                        Assert.Equal(expected(q, day, cell), data[cell % 2, cell / 2, day]);
                    }
                }
            }
        }

        [Fact]
        public void DepthIsStageMinusDem()
        {
            // Cell 3 holds the stage fill value, so its depth is NaN even though its DEM value is
            // 4.
            Export("depth", (depth, lastDay) => depth, "_depth.nc",
                (q, day, cell) => cell == 3 ? float.NaN : StageAt(q, day, cell) - (cell + 1));
        }

        [Fact]
        public void DaysSinceDryCountsFromTheLastDryDayAcrossQuarters()
        {
            Export("days_since_dry", (depth, lastDay) => new TimeSeries(depth, lastDay), "_dsd.nc", DaysSinceDryAt);
        }
    }
}
