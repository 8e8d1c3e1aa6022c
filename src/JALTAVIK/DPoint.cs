namespace JALTAVIK {
    /// <summary>
    /// Immutable point; the limit methods return new instances instead of changing this one.
    /// </summary>
    public class DPoint {

        private double x;
        private double y;

        public DPoint(double x, double y) {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// takes the max of x and the passed parameter for x and y, respectively
        /// </summary>
        public DPoint limitLower(double minX, double minY) {
            // Clamps each coordinate separately, so x and y can be raised independently of each
            // other.
            double newX = x < minX ? minX : x;
            double newY = y < minY ? minY : y;
            return new DPoint(newX, newY);
        }

        /// <summary>
        /// takes the min of x and the passed parameter for x and y, respectively
        /// </summary>
        public DPoint limitUpper(double maxX, double maxY) {
            // Clamps each coordinate separately, so x and y can be lowered independently of each
            // other.
            double newX = x > maxX ? maxX : x;
            double newY = y > maxY ? maxY : y;
            return new DPoint(newX, newY);
        }

        public double X{get{return x;}}
        public double Y { get { return y; } }
    }
}
