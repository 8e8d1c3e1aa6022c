/*
 * Holds one georeferenced grid of float values with an optional date, stored in a
 * Compressed2dArray indexed [column, row] with row 0 at the top, plus the grid's corner
 * coordinates and cell size. Grids are loaded from an ASCII header-plus-rows file, a netCDF
 * variable, a binary stream or an in-memory array, and can be written back as ASCII or binary.
 * Missing cells are NaN inside the object and become a numeric no-data value only when ASCII files
 * are read or written. Statistics are computed on first access and then cached, and maps compare
 * by date so lists of them sort chronologically.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace JALTAVIK
{
    class GeoMap : IComparable
    {
        /// <summary>
        /// Cell values indexed [column, row]; NCols and NRows report its two dimensions.
        /// </summary>
        private Compressed2dArray map;
        private Date date;
        private MapInfo mapInfo;
        private string name;
        /// <summary>
        /// Results of calculateStatistics, meaningful only once statsCalculated is true.
        /// </summary>
        private double max, min, average;
        private int numCells;
        private bool statsCalculated;

        //the binary compressed file format
        public GeoMap(BinaryReader br)
        {

            //date:
            Date.DateType dateType = (Date.DateType)br.ReadInt32();
            // Fields are read in the exact order ToFileBinary writes them: date type, year, month,
            // the day only for year-month-day dates, then ncols, nrows, corner X, corner Y, cell
            // size, and finally ncols*nrows floats.
            int year = br.ReadInt32();
            int month = br.ReadInt32();
            int day;

            if (dateType == Date.DateType.YearMonthDay)
            {
                day = br.ReadInt32();
                this.date = new Date(year, month, day);
            }
            else
            {
                this.date = new Date(year, month);
            }

            //GeoMap header:
            int ncols = br.ReadInt32();
            int nrows = br.ReadInt32();
            double Xcorner = br.ReadDouble();
            double Ycorner = br.ReadDouble();
            double CellSize = br.ReadDouble();
            this.mapInfo = new MapInfo(Xcorner, Ycorner, CellSize);

            //the map:            
            float[,] map = new float[ncols, nrows];
            // Values are stored row by row: all columns of row 0, then row 1, so a 3x2 grid reads
            // (0,0), (1,0), (2,0), (0,1). NaN cells come back as NaN.
            for (int row = 0; row < nrows; row++)
            {
                for (int col = 0; col < ncols; col++)
                {
                    map[col,row] = br.ReadSingle();
                }
            }
            this.map = new Compressed2dArray(map);            
            this.statsCalculated = false;
        }

        /// <summary>
        /// The file is opened read-only and is closed in the finally block even when reading
        /// throws. A null map info is detected only after closing, and then this constructor
        /// throws. The date is always NOT_A_DATE, so TimeSeries.addMap rejects such a map.
        /// </summary>
        public GeoMap(string netCdfFile, string variableName)
        {
            this.name = variableName;
            NetCDF.cmode mode = NetCDF.cmode.NC_NOWRITE;
            int netCdfId;
            NetCDF.nc_open(netCdfFile, mode, out netCdfId);
            float[,] map;
            try
            {
                map = NetCDF.readVariable2D(netCdfId, variableName);
                this.mapInfo = NetCDF.getMapInfo(netCdfId);
            }
            finally
            {
                NetCDF.nc_close(netCdfId);
            }
            this.date = Date.NOT_A_DATE;
            if (this.mapInfo == null)
            {
                throw new Exception("Unable to construct GeoMap from NetCDF file: " + netCdfFile);
            }
            this.map = new Compressed2dArray(map);
        }

        /// <summary>
        /// Exceptions from opening or parsing reach the caller; findMask and the folder TimeSeries
        /// constructor catch them to skip files that are not grids.
        /// </summary>
        public GeoMap(string fileName)
        {
            this.readASCIIFile(fileName);
        }

        //copy data to this GeoMap
        public GeoMap(float[,] map, MapInfo mapInfo, Date date)
        {
            this.map = new Compressed2dArray(map);
            this.mapInfo = new MapInfo(mapInfo);        
            this.date = date;
            this.statsCalculated = false;
        }        

        /// <summary>
        /// Rebuilds from the other map's Map array, a new MapInfo and the same Date object.
        /// </summary>
        public GeoMap(GeoMap map): this(map.Map, map.MapInfo, map.Date)
        {
        }       

        private void readASCIIFile(string fileName)
        {
            try
            {
                // A file name that yields no date is not an error; the map gets NOT_A_DATE
                // instead.
                this.date = Date.fromFileName(fileName);
                
            }
            catch
            {
                this.date = Date.NOT_A_DATE;
            }
            FileInfo fileInfoObj = new FileInfo(fileName);
            StreamReader file = fileInfoObj.OpenText();
            int ncols, nrows, noData;
            // Parsing the header first leaves the reader positioned at the first data row.
            this.mapInfo = GetMapInfo(file, out ncols, out nrows, out noData);
            float[,] map = new float[ncols, nrows];
            char[] delim = { ' ' };

            try
            {
                // A malformed header or a short, missing or unparsable row throws, so the file is
                // not taken as a grid.
                if (this.mapInfo == null)
                {
                    throw new Exception("Unable to construct GeoMap from ASCII file: " + fileName);
                }
                for (int i = 0; i < nrows; i++)
                {
                    // Runs of spaces count as one separator, and tokens beyond ncols on a row are
                    // ignored.
                    string[] lineArray = file.ReadLine().Split(delim, StringSplitOptions.RemoveEmptyEntries);

                    for (int j = 0; j < ncols; j++)
                    {
                        float value = float.Parse(lineArray[j]);
                        // The float is compared exactly with the integer no-data value, so -9999
                        // and -9999.0 both become NaN but -9999.5 stays data.
                        if (value == noData)
                        {
                            map[j, i] = float.NaN;
                        }
                        else
                        {
                            map[j, i] = value;
                        }
                    }
                }
            }
            finally
            {
                file.Close();
            }
            
            this.map = new Compressed2dArray(map);

        }
        
        /// <summary>
        /// Picks an integer that lies below every non-NaN cell. It starts from the first cell
        /// truncated minus 1, or 0 if that cell is NaN, and only ever moves down. Example with
        /// cells 5.7, 3.2, NaN, 10: the start is 4; 5.7 gives 4 &lt;= 4, so the value becomes 3;
        /// 3.2 gives 2 &lt;= 3, so it becomes 1; 10 gives 9, which is above 1, so it stays. The
        /// result is 1. A grid that is all NaN yields 0.
        /// </summary>
        private int findNoDataValue()
        {
            int noDataValue;
            if (double.IsNaN(GetValue(0, 0)))
            {
                noDataValue = 0;
            }
            else
            {
                noDataValue = (int)GetValue(0, 0) - 1;
            }

            int cols = this.NCols;
            int rows = this.NRows;
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    // The margin of 2 keeps the no-data value below the truncated data, so it
                    // never equals a real value.
                    if (!double.IsNaN(GetValue(j, i)) && (int)GetValue(j, i) - 1 <= noDataValue)
                    {
                        noDataValue = (int)GetValue(j, i) - 2;
                    }
                }
            }
            return noDataValue;
        }

        /// <summary>
        /// Writes the six header lines in the order GetMapInfo reads them, then one line per row.
        /// NaN cells are written as the computed no-data value, which no real cell equals, so
        /// reading the file with readASCIIFile restores them as NaN.
        /// </summary>
        public void ToFileASCII(string fileName)
        {
            int noDataValue = findNoDataValue();           

            FileInfo fileInfoObj = new FileInfo(fileName);
            StreamWriter file = fileInfoObj.CreateText();

            file.WriteLine("ncols         " + this.NCols);
            file.WriteLine("nrows         " + this.NRows);
            file.WriteLine("xllcorner     " + this.MapInfo.Xcorner);
            file.WriteLine("yllcorner     " + this.MapInfo.Ycorner);
            file.WriteLine("cellsize      " + this.MapInfo.CellSize);
            file.WriteLine("NODATA_value  " + noDataValue);
            int cols = this.NCols;
            int rows = this.NRows;
            for (int i = 0; i < rows; i++)
            {
                string line = "";
                for (int j = 0; j < cols; j++)
                {
                    if (double.IsNaN(GetValue(j, i)))
                    {
                        line = line + noDataValue + " ";
                    }
                    else
                    {
                        line = line + GetValue(j, i) + " ";
                    }

                }
                file.WriteLine(line);
            }
            file.Close();
        }

        /// <summary>
        /// This is the counterpart of the BinaryReader constructor, so any change to the field
        /// order must be made in both.
        /// </summary>
        public void ToFileBinary(BinaryWriter bw)
        {
            //Date ->  DateType, year, month [, day]
            bw.Write((int)this.date.TypeOfDate);
            bw.Write(this.date.Year);
            bw.Write(this.date.Month);
            if (this.date.TypeOfDate == Date.DateType.YearMonthDay)
            {
                bw.Write(this.date.Day);
            }
            bw.Write(this.NCols);
            bw.Write(this.NRows);
            bw.Write(this.MapInfo.Xcorner);
            bw.Write(this.MapInfo.Ycorner);
            bw.Write(this.MapInfo.CellSize);
            int ncols = this.NCols;
            int nrows = this.NRows;
            for (int row = 0; row < nrows; row++)
            {
                for (int col = 0; col < ncols; col++)
                {
                    // NaN is written as it is; unlike the ASCII writer, no no-data value is
                    // substituted.
                    bw.Write((float)GetValue(col, row));
                }
            }
        }

        //returns the value of the map at (<x>, <y>), or NaN if (<x>, <y>) lies outside the map.
        //The upper-left corner of the matrix is (0, 0), the lower-right corner is (NCols - 1, NRows - 1).
        public double GetValue(int x, int y)
        {
            // Indices outside the grid, including negative ones from GetValue(DPoint), return NaN
            // instead of throwing.
            if (x < 0 || x > this.NCols - 1 || y < 0 || y > this.NRows - 1)
            {
                return double.NaN;
            }
            else
            {
                return map.GetValue(x, y);
            }
        }

        //returns null if reading mapInfo fails
        public static MapInfo GetMapInfo(string fileName)
        {
           
            StreamReader file;
            try
            {

                FileInfo fileInfoObj = new FileInfo(fileName);
                file = fileInfoObj.OpenText();
            }
            catch
            {
                return null;
            }

            // Only a failure to open the file returns null here; header parse failures return null
            // from the overload below.
            MapInfo info = GetMapInfo(file);
            file.Close();
            return info;
        }

        private static MapInfo GetMapInfo(StreamReader file)
        {
            int ncols, nrows, noData;
            return GetMapInfo(file, out ncols, out nrows, out noData);
        }

        /// <summary>
        /// Reads exactly six lines. The key on each line is not checked; the rest of the line after
        /// the key must parse as one number. Keys must therefore come in the order ncols, nrows,
        /// xllcorner, yllcorner, cellsize, NODATA_value. NODATA_value must be an integer, so a
        /// header value such as -9999.0 makes the method return null.
        /// </summary>
        private static MapInfo GetMapInfo(StreamReader file, out int ncols, out int nrows, 
                                            out int noData)
        {
            double Xcorner;
            double Ycorner;
            double cellSize;
            MapInfo info;

            try
            {
                char[] delim = { ' ' };
                string[] lineSplit;

                lineSplit = file.ReadLine().Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                ncols = int.Parse(lineSplit[1]);
                lineSplit = file.ReadLine().Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                nrows = int.Parse(lineSplit[1]);
                lineSplit = file.ReadLine().Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                Xcorner = double.Parse(lineSplit[1]);
                lineSplit = file.ReadLine().Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                Ycorner = double.Parse(lineSplit[1]);
                lineSplit = file.ReadLine().Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                cellSize = double.Parse(lineSplit[1]);
                lineSplit = file.ReadLine().Split(delim, 2, StringSplitOptions.RemoveEmptyEntries);
                noData = int.Parse(lineSplit[1]);
                info = new MapInfo(Xcorner, Ycorner, cellSize);
            }
            catch
            {
                ncols = 0;
                nrows = 0;
                noData = 0;
                // Any malformed header returns null with zero sizes; readASCIIFile then throws.
                return null;
            }
            return info;
        }

        /// <summary>
        /// Loads every file in the folder that parses as an ASCII grid and skips the rest. Cells
        /// start as NaN in the mask. A cell becomes 1 when it compares unequal to 0, which includes
        /// NaN, in any map whose MapInfo equals the first loaded map's. The result is written to
        /// folder\mask.asc, and nothing is written when no file loads.
        /// </summary>
        public static void findMask(string folder)
        {
            string[] fileNames = Directory.GetFiles(folder);
            List<GeoMap> maps = new List<GeoMap>();
            for (int i = 0; i < fileNames.Length; i++)
            {
                Console.WriteLine(fileNames[i]);
                try
                {
                    maps.Add(new GeoMap(fileNames[i]));
                }
                catch
                {
                }
            }
            if (maps.Count == 0)
            {
                return;
            }
            float[,] mask = new float[maps[0].NCols, maps[0].NRows];
            for (int i = 0; i < mask.GetLength(1); i++)
            {
                for (int j = 0; j < mask.GetLength(0); j++)
                {
                    mask[j, i] = float.NaN;
                }
            }
            for (int i = 0; i < maps.Count; i++)
            {
                if (maps[i].MapInfo.Equals(maps[0].MapInfo))
                {
                    for (int row = 0; row < maps[i].NRows; row++)
                    {
                        for (int col = 0; col < maps[i].NCols; col++)
                        {
                            if (maps[i].GetValue(col, row) != 0)
                            {
                                mask[col, row] = 1;
                               
                            }
                        }
                    }
                }
            }
            // A null date is passed; ToFileASCII never reads the date.
            GeoMap maskMap = new GeoMap(mask, maps[0].MapInfo, null);
            maskMap.ToFileASCII(folder + "\\mask.asc");
        }

        /// <summary>
        /// Makes one pass over all cells and skips NaN; min and max start as NaN and take the first
        /// real value.
        /// </summary>
        private void calculateStatistics()
        {
            double sum = 0;
            this.numCells = 0;
            this.min = double.NaN;
            this.max = double.NaN;
            double value;
            for (int row = 0; row < this.NRows; row++)
            {
                for (int col = 0; col < this.NCols; col++)
                {
                    value = this.GetValue(col, row);
                    if (!double.IsNaN(value))
                    {
                        this.numCells++;
                        if (double.IsNaN(this.max))
                        {
                            this.max = value;
                        }
                        else if (value > this.max)
                        {
                            this.max = value;
                        }
                        
                        if (double.IsNaN(this.min))
                        {
                            this.min = value;
                        }
                        else if (value < this.min)
                        {
                            this.min = value;
                        }

                        sum += value;
                    }
                }
            }
            // With no real cells, numCells is 0, the division is 0.0/0, and average, min and max
            // all remain NaN.
            this.average = sum / this.numCells;
            this.statsCalculated = true;
        }

        /// <summary>
        /// The first read of Max, Min, Average or NumCells runs the statistics pass; later reads
        /// return the cached values.
        /// </summary>
        public double Max
        {
            get
            {
                if (!this.statsCalculated)
                {
                    this.calculateStatistics();
                }
                return this.max;
            }
        }

        public double Min
        {
            get
            {
                if (!this.statsCalculated)
                {
                    this.calculateStatistics();
                }
                return this.min;
            }
        }

        public double Average
        {
            get
            {
                if (!this.statsCalculated)
                {
                    this.calculateStatistics();
                }
                return this.average;
            }
        }

        public int NumCells
        {
            get
            {
                if (!this.statsCalculated)
                {
                    this.calculateStatistics();
                }
                return this.numCells;
            }
        }

        //gets the number of columns
        public int NCols
        {
            get { return this.map.GetLength(0); }
        }

        //gets the number of rows
        public int NRows
        {
            get { return this.map.GetLength(1); }
        }

        //returns a copy of mapInfo
        public MapInfo MapInfo
        {
            get { return new MapInfo(this.mapInfo); }
        }

        //returns the date
        public Date Date
        {
            get { return this.date; }
        }

        //returns the map array
        public float[,] Map
        {
            get { return this.map.GetArray(); }
        }        

        //IComparable implementation, uses Date as the comparison property
        //objects are equal if their Date is the same and sorted in chronological order
        int IComparable.CompareTo(object obj)
        {
            // A null argument or an object of another type returns 1, so it sorts before this map.
            // Equal dates return 0, and List.Sort does not keep the order of such ties.
            if (obj == null)
            {
                return 1;
            }
            if (obj.GetType() != this.GetType())
            {
                return 1;
            }
            GeoMap anotherMap = (GeoMap)obj;
            if (this.Date.isAfter(anotherMap.Date))
            {
                return 1;
            }
            else if (this.Date.isBefore(anotherMap.Date))
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
       
        //returns the value of the map at a UTM position
        //note that this returns NaN if utmPoint is off of the map
        public double GetValue(DPoint utmPoint)
        {
            //get value at a UTM pair
            int column = (int)Math.Floor((utmPoint.X - this.mapInfo.Xcorner) / this.mapInfo.CellSize);
            // The row is flipped because Ycorner is the lower edge. Example with Xcorner 1000,
            // Ycorner 2000, cell size 10, 5 rows and point (1025, 2015): column = floor(2.5) = 2,
            // and row = 5 - floor(1.5) - 1 = 3.
            int row = this.NRows - (int)Math.Floor((utmPoint.Y - this.mapInfo.Ycorner) / this.MapInfo.CellSize) - 1;
            return this.GetValue(column, row);
        }

        /// <summary>
        /// Subtracts cell by cell, so NaN in either map gives NaN. The result takes the minuend's
        /// map info and date.
        /// </summary>
        public static GeoMap operator-(GeoMap minuend, GeoMap subtrahend)
        {
            //map infos are the same, check
            if (!minuend.MapInfo.Equals(subtrahend.MapInfo) || minuend.NCols != subtrahend.NCols || minuend.NRows != subtrahend.NRows)
            {
                throw new ArgumentException("spatial properties of maps must be the same");
            }

            int cols = minuend.NCols;
            int rows = minuend.NRows;
            float[,] result = new float[cols, rows];
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    result[col, row] = (float)(minuend.GetValue(col, row) - subtrahend.GetValue(col, row));
                }
            }
            return new GeoMap(result, minuend.MapInfo, minuend.Date);
        }
    }
}
