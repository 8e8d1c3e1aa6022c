/*
 * Holds a grid's lower-left corner and cell size as read-only doubles. Equality needs the exact
 * same runtime type and exactly equal values, and the hash XORs the three component hashes, so
 * equal instances hash alike.
 */
using System;

namespace JALTAVIK
{
    /// <summary>
    /// records lower left corner coordinates and cell size for
    /// an ESRI ASCII grid. Read only
    /// </summary>
    class MapInfo
    {
        public readonly double Xcorner, Ycorner;
        public readonly double CellSize;

        public MapInfo(double xllcorner, double yllcorner, double cellSize)
        {
            Xcorner = xllcorner;
            Ycorner = yllcorner;
            CellSize = cellSize;
        }

        /// <summary>
        /// Copy constructor; the fields are doubles, so the copy shares nothing with the source.
        /// </summary>
        public MapInfo(MapInfo mapInfo) : this(mapInfo.Xcorner, mapInfo.Ycorner, mapInfo.CellSize)
        {
        }

        public override string ToString()
        {
            return "Xcorner: " + Xcorner + ", Ycorner: " + Ycorner + ", CellSize: " + CellSize;
        }
        
        public override bool Equals(object obj)
        {
            // The exact type match means a subclass instance never equals a base instance. Fields
            // are compared with !=, so a NaN value makes an instance unequal even to itself.
            if (obj == null || obj.GetType() != this.GetType())
            {
                return false;
            }

            MapInfo mi = (MapInfo) obj;

            if (mi.Xcorner != this.Xcorner)
            {
                return false;
            }
            if (mi.Ycorner != this.Ycorner)
            {
                return false;
            }
            if (mi.CellSize != this.CellSize)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// combines the corners and cell size that Equals compares
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return Xcorner.GetHashCode() ^ Ycorner.GetHashCode() ^ CellSize.GetHashCode();
        }
    }
}
