/*
 * Wraps the netCDF C library through P/Invoke to read gridded float variables, their cell-centre
 * georeference and a daily date axis, and to write one [column, row, time] series with its time
 * axis into a new file. A reader finds a variable by name and gets its dimension lengths through
 * getShape. It then fetches the whole variable in one call into a flat array in file order and
 * rearranges it so that x, the last file dimension, becomes the first array index. Most native
 * statuses go through check, which turns any nonzero code into an exception. CheckVariable,
 * getDates, getMapInfo and the attribute probe in readValues instead treat a nonzero status as
 * absence. The caller owns the ncid: it opens or creates the file, passes the id in and closes it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace JALTAVIK
{
    /// <summary>
    /// Reads and writes netCDF grids through the netCDF C library. Maps are laid out
    /// [column, row] and series [column, row, time]; a row is an index along the file's y.
    /// </summary>
    static class NetCDF
    {
        /// <summary>
        /// Loaded by name through the platform's library search, and CheckDll reports whether that
        /// load succeeds.
        /// </summary>
        private const string DLL = "netcdf.dll";
        /// <summary>
        /// Type codes passed to nc_def_var, equal to the netCDF C constants for int and float.
        /// </summary>
        private const int NC_INT = 4;
        private const int NC_FLOAT = 5;

        /// <summary>
        /// 0 opens a file read-only, and 4 makes nc_create fail when the file already exists.
        /// </summary>
        public enum cmode { NC_NOWRITE = 0, NC_NOCLOBBER = 4 }

        /// <summary>
        /// Each extern returns the netCDF status, which is 0 on success; ids come back through out
        /// parameters.
        /// </summary>
        [DllImport(DLL)]
        public static extern int nc_open(string path, cmode mode, out int ncid);

        [DllImport(DLL)]
        public static extern int nc_create(string path, cmode mode, out int ncid);

        [DllImport(DLL)]
        public static extern int nc_close(int ncid);

        [DllImport(DLL)]
        private static extern IntPtr nc_inq_libvers();

        [DllImport(DLL)]
        private static extern int nc_inq_varid(int ncid, string name, out int varid);

        [DllImport(DLL)]
        private static extern int nc_inq_varndims(int ncid, int varid, out int ndims);

        [DllImport(DLL)]
        private static extern int nc_inq_vardimid(int ncid, int varid, int[] dimids);

        /// <summary>
        /// Lengths are size_t in C, hence IntPtr here; callers cast them to int.
        /// </summary>
        [DllImport(DLL)]
        private static extern int nc_inq_dimlen(int ncid, int dimid, out IntPtr length);

        [DllImport(DLL)]
        private static extern int nc_inq_attlen(int ncid, int varid, string name, out IntPtr length);

        [DllImport(DLL)]
        private static extern int nc_get_att_text(int ncid, int varid, string name, byte[] value);

        [DllImport(DLL)]
        private static extern int nc_get_att_float(int ncid, int varid, string name, out float value);

        /// <summary>
        /// Fills a caller-allocated array whose size is the product of the dimension lengths, with
        /// the library converting the stored type to float.
        /// </summary>
        [DllImport(DLL)]
        private static extern int nc_get_var_float(int ncid, int varid, float[] values);

        [DllImport(DLL)]
        private static extern int nc_get_var_double(int ncid, int varid, double[] values);

        /// <summary>
        /// Dimensions, variables and attributes can only be defined before nc_enddef is called.
        /// </summary>
        [DllImport(DLL)]
        private static extern int nc_def_dim(int ncid, string name, IntPtr length, out int dimid);

        [DllImport(DLL)]
        private static extern int nc_def_var(int ncid, string name, int type, int ndims, int[] dimids, out int varid);

        [DllImport(DLL)]
        private static extern int nc_put_att_text(int ncid, int varid, string name, IntPtr length, byte[] value);

        [DllImport(DLL)]
        private static extern int nc_enddef(int ncid);

        [DllImport(DLL)]
        private static extern int nc_put_var_float(int ncid, int varid, float[] values);

        [DllImport(DLL)]
        private static extern int nc_put_var_int(int ncid, int varid, int[] values);

        /// <summary>
        /// True when the netCDF library can be loaded and answers.
        /// </summary>
        public static bool CheckDll()
        {
            try
            {
                // Any non-null version string counts as a working library. Only a missing library
                // becomes false; other load errors propagate.
                return nc_inq_libvers() != IntPtr.Zero;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
        }

        public static bool CheckVariable(int ncid, string name)
        {
            int varid;
            // Only the lookup status matters, so the id is discarded.
            return nc_inq_varid(ncid, name, out varid) == 0;
        }

        /// <summary>
        /// One date per value of the "time" variable, read as "days since YYYY-MM-DD"; null when
        /// the file has no time variable.
        /// </summary>
        public static List<Date> getDates(int ncid)
        {
            int varid;
            IntPtr length;
            // Both the variable and its units attribute must exist; if either is missing the
            // result is null, not an exception.
            if (nc_inq_varid(ncid, "time", out varid) != 0 || nc_inq_attlen(ncid, varid, "units", out length) != 0)
            {
                return null;
            }
            // The attribute length counts characters, so the buffer holds exactly the text.
            byte[] text = new byte[(int)length];
            check(nc_get_att_text(ncid, varid, "units", text));
            // "days since 2008-01-01" or "days since 2008-01-01 00:00:00": the time of day is ignored
            string[] ymd = Encoding.ASCII.GetString(text).Trim('\0', ' ').Split(' ', 'T')[2].Split('-');
            // The date is the third word after splitting on space or 'T', so "2008-01-01T00:00:00"
            // also works. A shorter or non-numeric date throws from indexing or int.Parse.
            DateTime origin = new DateTime(int.Parse(ymd[0]), int.Parse(ymd[1]), int.Parse(ymd[2]));
            // Time values are read as double whatever their stored type.
            double[] days = readDoubles(ncid, varid);
            List<Date> dates = new List<Date>();
            for (int i = 0; i < days.Length; i++)
            {
                // Fractions are floored, so 1.75 days from 2008-01-01 gives 2008-01-02, and -0.5
                // gives 2007-12-31.
                DateTime day = origin.AddDays(Math.Floor(days[i]));
                dates.Add(new Date(day.Year, day.Month, day.Day));
            }
            return dates;
        }

        /// <summary>
        /// Georeference from the cell-centre coordinate variables x and y; null when either is
        /// missing.
        /// </summary>
        public static MapInfo getMapInfo(int ncid)
        {
            int xId, yId;
            if (nc_inq_varid(ncid, "x", out xId) != 0 || nc_inq_varid(ncid, "y", out yId) != 0)
            {
                return null;
            }
            // Both axes are read whole; x needs at least two values to give a cell size.
            double[] x = readDoubles(ncid, xId);
            double[] y = readDoubles(ncid, yId);
            // The cell size comes from x alone and is used for y too.
            double cellSize = x[1] - x[0];
            double yMin = y[0];
            // The minimum is searched because y may run either way; with y = 2000, 1600 it is
            // 1600.
            for (int i = 1; i < y.Length; i++)
            {
                yMin = Math.Min(yMin, y[i]);
            }
            // Subtracting half a cell turns centres into the lower-left corner: x 500 with size
            // 400 gives 300, and y 1600 gives 1400.
            return new MapInfo(x[0] - cellSize / 2, yMin - cellSize / 2, cellSize);
        }

        public static float[,] readVariable2D(int ncid, string name)
        {
            int[] shape;
            // File order is (y, x), so shape[0] is the row count and shape[1] the column count.
            float[] values = readValues(ncid, name, 2, out shape);
            float[,] map = new float[shape[1], shape[0]];
            for (int row = 0; row < shape[0]; row++)
            {
                for (int col = 0; col < shape[1]; col++)
                {
                    // The flat index is row-major, so in a 2 x 2 grid the values 1, 2, 3, 4 land
                    // at [0,0], [1,0], [0,1], [1,1].
                    map[col, row] = values[row * shape[1] + col];
                }
            }
            return map;
        }

        public static float[,,] readVariable3D(int ncid, string name)
        {
            int[] shape;
            float[] values = readValues(ncid, name, 3, out shape);
            // File order (time, y, x) is reversed into [column, row, time].
            float[,,] array3d = new float[shape[2], shape[1], shape[0]];
            for (int t = 0; t < shape[0]; t++)
            {
                for (int row = 0; row < shape[1]; row++)
                {
                    for (int col = 0; col < shape[2]; col++)
                    {
                        // Each time step is a block of rows * cols values; with 2 x 2 cells, index
                        // 4 is [0, 0, 1].
                        array3d[col, row, t] = values[(t * shape[1] + row) * shape[2] + col];
                    }
                }
            }
            return array3d;
        }

        /// <summary>
        /// Defines x, y and a daily time axis from <paramref name="first"/> in a file just made by
        /// nc_create, then writes <paramref name="data"/> ([column, row, time]) as a float variable
        /// over (time, y, x).
        /// </summary>
        public static void writeVariable(int ncid, string name, float[,,] data, Date first)
        {
            // The first array index is the column, so it becomes x, the last file dimension.
            int cols = data.GetLength(0);
            int rows = data.GetLength(1);
            int steps = data.GetLength(2);
            int[] dims = new int[3];
            // Dimension ids are kept in file order time, y, x, so dims serves directly as the
            // variable's shape below.
            check(nc_def_dim(ncid, "time", (IntPtr)steps, out dims[0]));
            check(nc_def_dim(ncid, "y", (IntPtr)rows, out dims[1]));
            check(nc_def_dim(ncid, "x", (IntPtr)cols, out dims[2]));
            int timeId, varId;
            // Only time gets a coordinate variable, and x and y stay bare dimensions, so
            // getMapInfo returns null on the written file.
            check(nc_def_var(ncid, "time", NC_INT, 1, new int[] { dims[0] }, out timeId));
            // The origin is the first date, written as year-month-day for getDates to parse back.
            byte[] units = Encoding.ASCII.GetBytes("days since " + Date.pad(first.Year, 4) + "-" + Date.pad(first.Month, 2) + "-" + Date.pad(first.Day, 2));
            // The length passed is the byte count, so no terminating zero is stored.
            check(nc_put_att_text(ncid, timeId, "units", (IntPtr)units.Length, units));
            check(nc_def_var(ncid, name, NC_FLOAT, 3, dims, out varId));
            // Leaves define mode; the data puts below must come after this call.
            check(nc_enddef(ncid));

            int[] days = new int[steps];
            float[] values = new float[steps * rows * cols];
            for (int t = 0; t < steps; t++)
            {
                // Time values are day offsets 0, 1, 2, ... from the origin, so the series is
                // written as consecutive days.
                days[t] = t;
                for (int row = 0; row < rows; row++)
                {
                    for (int col = 0; col < cols; col++)
                    {
                        // This is the same row-major (time, y, x) layout that readVariable3D
                        // undoes.
                        values[(t * rows + row) * cols + col] = data[col, row, t];
                    }
                }
            }
            check(nc_put_var_int(ncid, timeId, days));
            // NaN values are stored as they are, and no fill or missing-value attribute is
            // defined.
            check(nc_put_var_float(ncid, varId, values));
        }

        /// <summary>
        /// The values of a variable with <paramref name="ndims"/> dimensions in file order, fill
        /// and missing values as NaN; shape holds the dimension lengths.
        /// </summary>
        private static float[] readValues(int ncid, string name, int ndims, out int[] shape)
        {
            int varid;
            // A missing variable throws here through check.
            check(nc_inq_varid(ncid, name, out varid));
            shape = getShape(ncid, varid);
            if (shape.Length != ndims)
            {
                // Rejects a variable of another rank, e.g. a 2-D DEM asked for as 3-D.
                throw new Exception(name + " has " + shape.Length + " dimensions, not " + ndims);
            }
            float[] values = new float[getSize(shape)];
            check(nc_get_var_float(ncid, varid, values));
            // Both attributes are tried, and each one present turns its exact matches into NaN.
            foreach (string attribute in new string[] { "_FillValue", "missing_value" })
            {
                float noData;
                // A missing attribute gives a nonzero status, which simply skips it.
                if (nc_get_att_float(ncid, varid, attribute, out noData) == 0)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        // The comparison is exact, so a stored value must equal the attribute as a
                        // float; a NaN attribute never matches.
                        if (values[i] == noData)
                        {
                            values[i] = float.NaN;
                        }
                    }
                }
            }
            return values;
        }

        private static double[] readDoubles(int ncid, int varid)
        {
            // The whole variable is read, whatever its rank.
            double[] values = new double[getSize(getShape(ncid, varid))];
            check(nc_get_var_double(ncid, varid, values));
            return values;
        }

        private static int[] getShape(int ncid, int varid)
        {
            int ndims;
            // The shape follows the variable's dimension order, which is the file's storage order.
            check(nc_inq_varndims(ncid, varid, out ndims));
            int[] dimids = new int[ndims];
            check(nc_inq_vardimid(ncid, varid, dimids));
            int[] shape = new int[ndims];
            for (int i = 0; i < ndims; i++)
            {
                IntPtr length;
                check(nc_inq_dimlen(ncid, dimids[i], out length));
                shape[i] = (int)length;
            }
            return shape;
        }

        private static int getSize(int[] shape)
        {
            // Starts at 1, so a variable without dimensions counts as one value.
            int size = 1;
            for (int i = 0; i < shape.Length; i++)
            {
                size *= shape[i];
            }
            return size;
        }

        private static void check(int status)
        {
            // Any nonzero status, including netCDF's negative error codes, raises an exception
            // carrying the number.
            if (status != 0)
            {
                throw new Exception("netCDF error " + status);
            }
        }
    }
}
