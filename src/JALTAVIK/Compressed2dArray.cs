using System;

namespace JALTAVIK
{
    /// <summary>
    /// A 2d array of floats that reduces space by removing rows and columns
    /// that contain all NaN values, effectively 'compressing' the array in size
    /// </summary>
    class Compressed2dArray
    {
        /// <summary>
        /// Each row x keeps only the span from its first to last non-NaN value; offsets[x] is the y
        /// index of that span's first cell.
        /// </summary>
        int xSize;
        int ySize;
        int[] offsets;
        float[][] data;

        public Compressed2dArray(float[,] array2d)
        {
            xSize = array2d.GetLength(0);
            ySize = array2d.GetLength(1);
            data = new float[xSize][];
            offsets = new int[xSize];

            int firstIndex, lastIndex;
            // NaN values between the first and last real value stay stored, so only leading and
            // trailing NaN runs are dropped.
            for (int x = 0; x < xSize; x++)
            {
                
                //find the first and last non-NaN value in each row
                firstIndex = -1;
                lastIndex = -1;
                for (int y = 0; y < ySize; y++)
                {
                    if (!float.IsNaN(array2d[x, y]))
                    {
                        if (firstIndex == -1)
                        {
                            firstIndex = y;
                        }
                        lastIndex = y;
                    }
                }

                //if there is no non-NaN in the row, it is empty
                if (lastIndex == -1)
                {
                    // Empty rows keep offset 0 and a zero-length array, so GetValue returns NaN
                    // for every y in them.
                    data[x] = new float[0];
                }
                //otherwise, the array will hold only the contiguous block of float values
                else
                {
                    offsets[x] = firstIndex;
                    // Example: a row whose real values sit at y = 3 and y = 7 stores 5 floats with
                    // offset 3.
                    data[x] = new float[lastIndex - firstIndex + 1];
                    for (int i = 0; i < data[x].Length; i++)
                    {
                        data[x][i] = array2d[x, i + firstIndex];
                    }
                }
            }
        }

        public float GetValue(int x, int y)
        {
            // Bounds are checked against the uncompressed size, so an index in range but outside a
            // row's stored span returns NaN instead of throwing.
            if((x < 0 || y < 0 || x >= xSize || y >= ySize))
            {
                throw new ArgumentOutOfRangeException("array index invalid: " + x + ", " + y);
            }

            if (data[x].Length == 0)
            {
                return float.NaN;
            }

            //adjust for positioning changes because of compression
            y -= offsets[x];

            if (y >= 0 && y < data[x].Length)
            {
                return data[x][y];
            }
            else
            {
                return float.NaN;
            }

        }

        public int GetLength(int dimension)
        {
            if (dimension == 0)
            {
                return xSize;
            }
            else if(dimension == 1)
            {
                return ySize;
            }
            else
            {
                throw new ArgumentOutOfRangeException(dimension + " is an invalid dimension number");
            }
        }

        /// <summary>
        /// returns an uncompressed version of the data as a 2d array
        /// </summary>
        /// <returns></returns>
        public float[,] GetArray()
        {
            // Rebuilds the full size, restoring trimmed cells as NaN.
            float[,] array2d = new float[GetLength(0), GetLength(1)];
            
            for(int y = 0; y < GetLength(1); y++)
            {
                for(int x = 0; x < GetLength(0); x++)
                {
                    array2d[x,y] = GetValue(x, y);
                }
            }

            return array2d;
        }

    }
}
