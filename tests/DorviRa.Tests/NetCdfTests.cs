/*
 * Round-trips a written series through the NetCDF reader and reads ncgen-made grids. It checks the
 * array layout, dates, fill and missing values as NaN, map info, and the null or exception answers
 * when a variable or axis is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JALTAVIK;
using Xunit;

namespace DorviRa.Tests
{
    public class NetCdfTests
    {
        [Fact]
        public void CheckDllFindsTheInstalledLibrary()
        {
            // Fails when the native netCDF library cannot be loaded on the test machine.
            Assert.True(NetCDF.CheckDll());
        }

        [Fact]
        public void WrittenSeriesReadsBackWithItsDatesAndNaN()
        {
            string path = Path.Combine(Grids.NewFolder(), "series.nc");
            float[,,] data = new float[3, 2, 2];
            for (int t = 0; t < 2; t++)
            {
                for (int row = 0; row < 2; row++)
                {
                    for (int col = 0; col < 3; col++)
                    {
                        // Each value encodes its own position, e.g. 112 is [2, 1, 1], so any
                        // swapped index breaks equality.
                        data[col, row, t] = 100 * t + 10 * row + col;
                    }
                }
            }
            // NaN must come back from the write and read as NaN.
            data[2, 1, 1] = float.NaN;
            int ncid;
            Assert.Equal(0, NetCDF.nc_create(path, NetCDF.cmode.NC_NOWRITE, out ncid));
            // Starting on 28 February 2008 makes the second day the leap day.
            NetCDF.writeVariable(ncid, "depth", data, new Date(2008, 2, 28));
            Assert.Equal(0, NetCDF.nc_close(ncid));

            Assert.Equal(0, NetCDF.nc_open(path, NetCDF.cmode.NC_NOWRITE, out ncid));
            List<Date> dates = NetCDF.getDates(ncid);
            float[,,] read = NetCDF.readVariable3D(ncid, "depth");
            NetCDF.nc_close(ncid);
            Assert.Equal(new[] { new Date(2008, 2, 28), new Date(2008, 2, 29) }, dates);
            Assert.Equal(data, read);
            Assert.True(float.IsNaN(read[2, 1, 1]));
        }

        [Fact]
        public void GridsReadFillValuesAsNaNAndTheirMapInfoFromCellCentres()
        {
            string folder = Grids.NewFolder();
            // Values are time-major: day 0 is 1, 2, 3, -9999 and day 1 is 5 to 8, so the fill
            // value is at [1, 1, 0].
            string stage = Grids.Stage(folder, "stage.nc", "2008-01-01", "0, 1", "1, 2, 3, -9999, 5, 6, 7, 8");
            // The -1 is the DEM's missing value and reads as NaN at [1, 0].
            string dem = Grids.Dem(folder, "dem.nc", "1, -1, 3, 4");
            int ncid;

            NetCDF.nc_open(stage, NetCDF.cmode.NC_NOWRITE, out ncid);
            float[,,] series = NetCDF.readVariable3D(ncid, "stage");
            MapInfo info = NetCDF.getMapInfo(ncid);
            NetCDF.nc_close(ncid);
            Assert.Equal(new float[2, 2, 2] { { { 1, 5 }, { 3, 7 } }, { { 2, 6 }, { float.NaN, 8 } } }, series);
            Assert.Equal(new MapInfo(300, 1400, 400), info);

            NetCDF.nc_open(dem, NetCDF.cmode.NC_NOWRITE, out ncid);
            float[,] map = NetCDF.readVariable2D(ncid, "dem");
            NetCDF.nc_close(ncid);
            Assert.Equal(new float[2, 2] { { 1, 3 }, { float.NaN, 4 } }, map);
        }

        [Fact]
        public void MissingVariablesThrowAndMissingAxesGiveNull()
        {
            string folder = Grids.NewFolder();
            string dem = Grids.Dem(folder, "dem.nc", "1, 2, 3, 4");
            string written = Path.Combine(folder, "written.nc");
            int ncid;
            NetCDF.nc_create(written, NetCDF.cmode.NC_NOWRITE, out ncid);
            NetCDF.writeVariable(ncid, "depth", new float[2, 2, 1], new Date(2008, 1, 1));
            NetCDF.nc_close(ncid);

            NetCDF.nc_open(dem, NetCDF.cmode.NC_NOWRITE, out ncid);
            // A missing name throws from check, and a 2-D variable read as 3-D throws from the
            // rank test.
            Assert.Throws<Exception>(() => NetCDF.readVariable2D(ncid, "stage"));
            Assert.Throws<Exception>(() => NetCDF.readVariable3D(ncid, "dem"));
            // The DEM has no time variable, so getDates returns null.
            Assert.Null(NetCDF.getDates(ncid));
            NetCDF.nc_close(ncid);

            NetCDF.nc_open(written, NetCDF.cmode.NC_NOWRITE, out ncid);
            // The written file has x and y only as dimensions, so getMapInfo finds no axis
            // variables.
            Assert.Null(NetCDF.getMapInfo(ncid));
            Assert.False(NetCDF.CheckVariable(ncid, "stage"));
            NetCDF.nc_close(ncid);
        }
    }
}
