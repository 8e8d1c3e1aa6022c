/*
 * Checks quarter stepping and formatting of Date, value equality of MapInfo inside a hash set, and
 * parsing of ASCII grids, including inputs that must be rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JALTAVIK;
using Xunit;

namespace DorviRa.Tests
{
    public class JaltavikTests
    {
        [Fact]
        public void QuarterDatesStepBackAndPrintTheirQuarter()
        {
            // Stepping back from q1 crosses into the previous year.
            Assert.Equal(new Date(2007, Date.Quarter.q4), new Date(2008, Date.Quarter.q1).previous());
            Assert.Equal(new Date(2008, Date.Quarter.q2), new Date(2008, Date.Quarter.q3).previous());
            Assert.Equal("2008_q1", new Date(2008, Date.Quarter.q1).ToString());
            Assert.Equal("2008/q4", new Date(2008, Date.Quarter.q4).ToStringSpreadsheet());
        }

        [Fact]
        public void EqualMapInfosHashAlike()
        {
            // Two equal values must also hash alike for the set to keep just one.
            Assert.Single(new HashSet<MapInfo> { new MapInfo(300, 1400, 400), new MapInfo(300, 1400, 400) });
        }

        [Fact]
        public void AsciiGridsWithABadHeaderOrRowThrow()
        {
            string folder = Grids.NewFolder();
            string header = "ncols 2\nnrows 2\nxllcorner 300\nyllcorner 1400\ncellsize 400\nNODATA_value -9999\n";
            string grid = Path.Combine(folder, "grid.asc");
            File.WriteAllText(grid, header + "1 -9999\n3 4\n");
            GeoMap map = new GeoMap(grid);
            Assert.Equal(new MapInfo(300, 1400, 400), map.MapInfo);
            // The first text row is row 0, and its NODATA entry reads as NaN at [1, 0].
            Assert.Equal(new float[2, 2] { { 1, 3 }, { float.NaN, 4 } }, map.Map);

            // In turn: no header, a short second row, a missing row, and a non-numeric value.
            foreach (string text in new[] { "not a grid\n", header + "1 2\n3\n", header + "1 2\n", header + "1 2\n3 x\n" })
            {
                File.WriteAllText(grid, text);
                Assert.ThrowsAny<Exception>(() => new GeoMap(grid));
            }
        }
    }
}
