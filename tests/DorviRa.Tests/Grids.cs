using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorviRa.Tests
{
    /// <summary>
    /// Makes small netCDF grids for the tests with ncgen: 2 x 2 cells, x = 500, 900 and
    /// y = 2000, 1600 (cell centres), so every grid has the map info (300, 1400, 400).
    /// </summary>
    internal static class Grids
    {
        private const string Axes = "double x(x) ; double y(y) ; ";
        private const string AxesData = "x = 500, 900 ; y = 2000, 1600 ; ";

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dorvira-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A stage series over (time, y, x) whose fill value is -9999.</summary>
        public static string Stage(string folder, string name, string start, string days, string values)
        {
            return Ncgen(folder, name, "dimensions: x = 2 ; y = 2 ; time = " + days.Split(',').Length + " ; variables: " + Axes
                + "int time(time) ; time:units = \"days since " + start + " 00:00:00\" ; float stage(time, y, x) ; stage:_FillValue = -9999.f ; data: "
                + AxesData + "time = " + days + " ; stage = " + values + " ;");
        }

        /// <summary>A DEM over (y, x) whose missing value is -1.</summary>
        public static string Dem(string folder, string name, string values)
        {
            return Ncgen(folder, name, "dimensions: x = 2 ; y = 2 ; variables: " + Axes
                + "float dem(y, x) ; dem:missing_value = -1.f ; data: " + AxesData + "dem = " + values + " ;");
        }

        private static string Ncgen(string folder, string name, string body)
        {
            string cdl = Path.Combine(folder, name + ".cdl");
            string path = Path.Combine(folder, name);
            File.WriteAllText(cdl, "netcdf grid { " + body + " }");
            Process ncgen = Process.Start(new ProcessStartInfo("ncgen", "-o \"" + path + "\" \"" + cdl + "\"") { UseShellExecute = false });
            ncgen.WaitForExit();
            Assert.Equal(0, ncgen.ExitCode);
            File.Delete(cdl);
            return path;
        }
    }
}
