/*
 * Keeps a date-ordered list of GeoMaps that all share one MapInfo and grid size. A series is built
 * from a folder of ASCII grids, from a 3D netCDF variable, by merging two series, by adding maps
 * one at a time, or as a days-since-dry series derived from depths. addMap and the folder
 * constructor silently drop maps that lack a real date or have a different extent. Lookups by date
 * go through getDates and getMap, and getMapArray packs the maps into a [column, row, time] array.
 * The days-since-dry builder shares a static dry-flag grid between instances, so the order in
 * which series are built affects their results.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace JALTAVIK
{
    class TimeSeries
    {        

        /// <summary>
        /// Kept in date order; getMapArray, StartDate and EndDate depend on that order.
        /// </summary>
        private List<GeoMap> maps;
        private MapInfo mapInfo;
        private int nCols, nRows;
        private string name;

        /// <summary>
        /// Shared by every days-since-dry TimeSeries built in this process, so a seeded series
        /// keeps the dry flags left by the series built before it on a grid of the same size.
        /// </summary>
        private static bool[,] dryDayEncountered = null;

        /// <summary>
        /// Leaves every field unset; operator- uses it and then assigns the fields itself.
        /// </summary>
        public TimeSeries()
        {

        }

        /// <summary>
        /// Starts an empty series; the first dated map passed to addMap fixes its extent.
        /// </summary>
        public TimeSeries(string name)
        {
            this.name = name;
            this.maps = new List<GeoMap>();
        }

        /// <summary>
        /// The first map with a real date sets mapInfo, nCols and nRows. Later maps must match them
        /// exactly or are ignored without an error. Every call sorts the whole list again.
        /// </summary>
        public void addMap(GeoMap map)
        {
            
            //make sure map is spatially identical and right date
            if (this.maps.Count == 0)
            {
                if (map.Date != null && !map.Date.Equals(Date.NOT_A_DATE))
                {

                    this.maps.Add(map);
                    this.mapInfo = map.MapInfo;
                    this.nCols = map.NCols;
                    this.nRows = map.NRows;
                }

            }
            else
            {
                if (map.Date != null && !map.Date.Equals(Date.NOT_A_DATE) && map.MapInfo.Equals(this.mapInfo) && map.NCols == this.nCols && map.NRows == this.nRows)
                {
                    this.maps.Add(map);
                }

            }
            this.maps.Sort();

        }

        /// <summary>
        /// Tries each file in the folder as an ASCII grid and skips files that throw or fail the
        /// same checks as addMap. It throws only when no map was accepted.
        /// </summary>
        public TimeSeries(string folder, string name)
        {
            this.name = name;
            this.maps = new List<GeoMap>();
            string[] fileNames = Directory.GetFiles(folder);
            GeoMap map;
            for (int i = 0; i < fileNames.Length; i++)
            {
                try
                {
                    map = new GeoMap(fileNames[i]);
                    if (this.maps.Count == 0)
                    {
                        if (map.Date!= null && !map.Date.Equals(Date.NOT_A_DATE))
                        {
                        
                            this.maps.Add(map);
                            this.mapInfo = map.MapInfo;
                            this.nCols = map.NCols;
                            this.nRows = map.NRows;
                        }

                    }
                    else
                    {
                        if (map.Date != null && !map.Date.Equals(Date.NOT_A_DATE) && map.MapInfo.Equals(this.mapInfo) && map.NCols == this.nCols && map.NRows == this.nRows)
                        {
                            this.maps.Add(map);
                        }

                    }
                }
                catch
                {
                }
            }
            this.maps.Sort();
            if (this.maps.Count == 0)
            {
                throw new Exception("No maps were added to the new TimeSeries, " + folder);
            }
            
        }

        /// <summary>
        /// NOT_USED is never read; it only makes this signature differ from the (folder, name) one.
        /// Slice i of the third dimension is paired with dates[i], and maps are not filtered by
        /// date here.
        /// </summary>
        public TimeSeries(string netCdfFile, string variableName, bool NOT_USED)
        {
            this.name = variableName;
            NetCDF.cmode mode = NetCDF.cmode.NC_NOWRITE;
            int netCdfId;
            NetCDF.nc_open(netCdfFile, mode, out netCdfId);
            float[,,] array3d;
            List<Date> dates;
            try
            {
                array3d = NetCDF.readVariable3D(netCdfId, variableName);
                this.mapInfo = NetCDF.getMapInfo(netCdfId);
                dates = NetCDF.getDates(netCdfId);
            }
            finally
            {
                NetCDF.nc_close(netCdfId);
            }
            this.maps = new List<GeoMap>();
            int numMaps = array3d.GetLength(2);

            for (int i = 0; i < numMaps; i++)
            {
                float[,] map = get2dSlice(array3d, i);
                
                this.maps.Add(new GeoMap(map, this.mapInfo, dates[i]));
            }
            this.nRows = maps[0].NRows;
            this.nCols = maps[0].NCols;
            this.maps.Sort();
            if (this.maps.Count == 0 || this.mapInfo == null || this.name == null)
            {
                throw new Exception("Unable to construct TimeSeries from NetCDF file: " + netCdfFile);
            }
        }

        //two time series must have the same spatial dims
        public TimeSeries(TimeSeries ts1, TimeSeries ts2)
        {
            // A shared name is kept as it is; different names are joined as "first/second".
            if (ts1.Name == ts2.Name)
            {
                this.name = ts1.Name;
            }
            else
            {
                this.name = ts1.Name + "/" + ts2.Name;
            }
            if (!ts1.MapInfo.Equals(ts2.MapInfo) || ts1.NCols != ts2.NCols || ts1.NRows != ts2.NRows)
            {
                throw new Exception("spatial properties are different -- cannot combine TimeSeries");
            }
            this.mapInfo = ts1.MapInfo;
            this.nCols = ts1.NCols;
            this.nRows = ts1.NRows;
            List<Date> dates1 = ts1.getDates();
            List<Date> dates2 = ts2.getDates();
            this.maps = new List<GeoMap>();
            // The same GeoMap objects are added, not copies. A date that appears in both series
            // appears twice after sorting.
            for (int i = 0; i < dates1.Count; i++)
            {
                this.maps.Add(ts1.getMap(dates1[i]));
            }
            for (int i = 0; i < dates2.Count; i++)
            {
                this.maps.Add(ts2.getMap(dates2[i]));                

            }
            this.maps.Sort();
        }

        //constructor to make a "Days since dry" TimeSeries from a TimeSeries of depths
        public TimeSeries(TimeSeries depth, GeoMap daysSinceDrySeed)
        {
            //copy the name of depth and add to it
            this.name = depth.Name + " -- days since dry";
            this.mapInfo = depth.mapInfo;
            this.nCols = depth.NCols;
            this.nRows = depth.NRows;
            List<Date> dates = depth.getDates();
            this.maps = new List<GeoMap>();
            // For each cell: a NaN depth gives NaN; a depth of 0 or less gives 0 and marks the
            // cell as having been dry; a wet cell already marked gets its previous count plus the
            // gap to the previous date; a wet cell never marked stays NaN. Example with depths 0,
            // 3, 4 and gaps of 2 then 1 between dates: the counts are 0, 2, 3.
            float[,] previousMap = null;
            
            //if the dryDayEncountered array is being newly initialized, then it hasn't
            //been encountered yet, so dryDayEncountered needs to be initialized
            //empty to start with.  Otherwise, it will carry overthe dryDayEncountereds
            //from the last TimeSeries in which it was used, which is incorrect usually
            if (TimeSeries.dryDayEncountered == null || daysSinceDrySeed == null
                || TimeSeries.dryDayEncountered.GetLength(0) != NCols || TimeSeries.dryDayEncountered.GetLength(1) != NRows)
            {
                // With no seed, the flags always start empty, so wet cells on the first date
                // become NaN.
                TimeSeries.dryDayEncountered = new bool[NCols, NRows];
               
            }
            if (daysSinceDrySeed == null)
            {
                //start off the TimeSeries with NaN where the first map has NaN, zeros 
                //everywhere else            

                GeoMap firstMap = depth.getMap(dates[0]);
                previousMap = new float[NCols, NRows];
                for (int i = 0; i < NRows; i++)
                {
                    for (int j = 0; j < NCols; j++)
                    {
                        double value = firstMap.GetValue(j, i);
                        if (double.IsNaN(value))
                        {
                            previousMap[j, i] = float.NaN;
                        }
                        else
                        {
                            previousMap[j, i] = 0;
                        }
                    }
                }
            }
            else
            {
                // The first date adds 1 to these seed counts; the seed array is only read, never
                // written, because results go into the separate map array.
                previousMap = daysSinceDrySeed.Map;
            }
            
            float[,] map = new float[NCols, NRows];            
            for (int k = 0; k < dates.Count; k++)
            {
                GeoMap depthMap = depth.getMap(dates[k]);
                int thisDistance;
                if (k > 0)
                {
                    //get the distance in days since the early day
                    thisDistance = dates[k].distance(dates[k - 1]);
                }
                else
                {
                    //restart the dry day tracking when the seed lies more than 80 days
                    //before the first day of the series
                    thisDistance = 1;
                    if (daysSinceDrySeed != null && dates[0].distance(daysSinceDrySeed.Date) > 80)
                    {
                        TimeSeries.dryDayEncountered = new bool[NCols, NRows];
                    }
                    
                }
                for (int i = 0; i < NRows; i++)
                {
                    for (int j = 0; j < NCols; j++)
                    {
                        double depthValue = depthMap.GetValue(j, i);
                        if (double.IsNaN(depthValue))
                        {
                            map[j, i] = float.NaN;
                        }
                        else if (depthValue <= 0)
                        {
                            TimeSeries.dryDayEncountered[j, i] = true;
                            map[j, i] = 0;
                        }
                        else if (TimeSeries.dryDayEncountered[j, i])
                        {
                            // A NaN previous count stays NaN after the addition.
                            map[j, i] = previousMap[j, i] + thisDistance;
                        }
                        else
                        {
                            map[j, i] = float.NaN;
                        }
                    }
                }
                this.maps.Add(new GeoMap(map, this.MapInfo, dates[k]));
                previousMap = map;
                // A new array is needed because map has just become previousMap, and the next date
                // reads from it while writing new counts.
                map = new float[NCols, NRows];
                
            }
        }

        /// <summary>
        /// Subtracts the same GeoMap from every map, in date order. Only MapInfo is checked here; a
        /// size mismatch throws from GeoMap's operator-. The result has no name.
        /// </summary>
        public static TimeSeries operator -(TimeSeries minuend, GeoMap subtrahend)
        {
            //map infos are the same, check
            if (!minuend.MapInfo.Equals(subtrahend.MapInfo))
            {
                throw new ArgumentException("MapInfo of TimeSeries and GeoMap must be the same");
            }

            List<Date> dates = minuend.getDates();
            TimeSeries result = new TimeSeries();
            result.maps = new List<GeoMap>();
            result.nCols = minuend.NCols;
            result.nRows = minuend.NRows;
            result.mapInfo = minuend.MapInfo;
            for (int i = 0; i < dates.Count; i++)
            {
                result.maps.Add(minuend.getMap(dates[i]) - subtrahend);
            }
            return result;

        }
        
        //must be same order as List<Map> maps!!!
        public float[,,] getMapArray()
        {
            // The third index follows list order, so slice i holds the i-th date after sorting,
            // matching get2dSlice.
            float [,,]array3d = new float[nCols, nRows, maps.Count];
            for (int i = 0; i < maps.Count; i++)
            {
                float[,] map2d = maps[i].Map;
                for (int j = 0; j < nRows; j++)
                {
                    for (int k = 0; k < nCols; k++)
                    {
                        array3d[k, j, i] = map2d[k, j];
                    }
                }
            }
            return array3d;
        }

        //index is in the z direction -- makes a x-y map out of a x-y-z array
        public static float[,] get2dSlice(float[,,] array3d, int index)
        {
            int cols = array3d.GetLength(0);
            int rows = array3d.GetLength(1);
            float[,] retArray = new float[cols, rows];
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    retArray[col, row] = array3d[col, row, index];
                }
            }
            return retArray;
        }

        public List<Date> getDates()
        {
            List<Date> dates = new List<Date>();
            for (int i = 0; i < maps.Count; i++)
            {
                dates.Add(maps[i].Date);
            }
            return dates;
        }

        public GeoMap getMap(Date date)
        {
            // A linear search by Date.Equals that returns the first map with that date, or null if
            // there is none.
            int index = maps.FindIndex(delegate(GeoMap map)
                {
                    return map.Date.Equals(date);
                });
            if (index >= 0)
            {
                return maps[index];
            }
            else
            {
                return null;
            }

            
        }

        public int NumMaps
        {
            get { return this.maps.Count; }
        }

        public Date StartDate
        {
            // StartDate and EndDate read the sorted list directly and throw on an empty series.
            get { return this.maps[0].Date; }
        }

        public Date EndDate
        {
            get { return this.maps[this.maps.Count - 1].Date; }
        }

        //returns a copy of the name
        public string Name
        {
            get { return this.name; }
        }
       

        public MapInfo MapInfo
        {
            get { return this.mapInfo; }
        }

        public int NCols
        {
            get { return this.nCols; }
        }

        public int NRows
        {
            get { return this.nRows; }
        }

    }
}
