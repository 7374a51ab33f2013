using System;

namespace GeostatisticalServices.Geometry
{
    /// <summary>
    /// Utils for calcule distance whit double value
    /// </summary>

    public class Interval
    {
        public readonly double Low;  // the low  endpoint
        public readonly double High;  // the high endpoint

        // precondition - low must be <= high
        public Interval(double low, double high)
        {
            // Equal endpoints are allowed, giving a one-point interval.
            if (this.Less(high, low))
                throw new ArithmeticException("Illegal argument");

            this.Low = low;
            this.High = high;
        }

        // check whether x is between low and high (inclusive) - Contains
        public bool Contains(double x)
        {
            // Both endpoints are included.
            return !this.Less(x, this.Low) && !this.Less(this.High, x);
        }

        // intersects
        public bool Intersects(Interval that)
        {
            // Touching endpoints count as intersecting: [0,1] and [1,2] intersect.
            if (this.Less(this.High, that.Low)) // this interval is to the left of that interval
                return false;

            if (this.Less(that.High, this.Low)) // this interval is to the right of that interval
                return false;

            return true;
        }

        public bool Equals(Interval that)
        {
            if (this.Low.Equals(that.Low) && this.High.Equals(that.High))
                return true;
            else
                return false;
        }

        public bool Less(double x, double y)
        {
            return x.CompareTo(y) < 0;
        }

        // To String
        public override string ToString()
        {
            return "[" + this.Low + ", " + this.High + "]";
        }
    }
    /// <summary>
    /// Intersects and Contains test only X and Y; IntervalZ is stored but not consulted here.
    /// </summary>
    public class Interval2D
    {
        public readonly Interval IntervalX;        // X-interval of rectangle
        public readonly Interval IntervalY;        // Y-interval of rectangle
        public readonly Interval IntervalZ;        // Z-interval of rectangle

        public Interval2D(Interval intervalX, Interval intervalY, Interval intervalZ)
        {
            this.IntervalX = intervalX;
            this.IntervalY = intervalY;
            this.IntervalZ = intervalZ;
        }

        public bool Intersects(Interval2D b)
        {
            if (!this.IntervalX.Intersects(b.IntervalX))
                return false;
            if (!this.IntervalY.Intersects(b.IntervalY))
                return false;
            return true;
        }

        public bool Contains(double x, double y)
        {
            return this.IntervalX.Contains(x) && this.IntervalY.Contains(y);
        }

        public override string ToString()
        {
            return this.IntervalX + " x " + this.IntervalY;
        }
    }

    public class Utils
    {
        /// <summary>
        /// Convert to Radians angle
        /// </summary>
        public static double ToRad(double value)
        {
            return (value * Math.PI) / 180;
        }
        /// <summary>
        /// Convert to Degrees angle
        /// </summary>
        public static double ToDeg(double value)
        {
            return (value * 180) / Math.PI;
        }

        /// <summary>
        /// Get Distance using Pitagorean theorem for point  and point where i drill
        /// </summary>
        public static double GetDistance(double x, double y, double z, Kpoint point)
        {
            // z is not used, so the distance is measured in the XY plane only.
            return GetDistanceXY(x, y, point);
        }

        public static double GetDistanceXY(double x, double y, Kpoint point)
        {
            return Math.Sqrt(((point.X - x) * (point.X - x)) + ((point.Y - y) * (point.Y - y)));
        }

        public static double GetDistanceXY(Kpoint pointi, Kpoint point)
        {
            return Math.Sqrt(((point.X - pointi.X) * (point.X - pointi.X)) + ((point.Y - pointi.Y) * (point.Y - pointi.Y)));
        }

        /// <summary>
        /// Get Distance using Pitagorean theorem for point  and point where i drill
        /// </summary>
        public static double GetDistance(Kpoint pointi, Kpoint point)
        {
            return Math.Sqrt(((point.X - pointi.X) * (point.X - pointi.X)) + ((point.Y - pointi.Y) * (point.Y - pointi.Y)));
        }

        /// <summary>
        /// Get semivariance 
        /// </summary>
        public static double GetSemivariance(Kpoint pointi, Kpoint point)
        {
            // Half the squared difference of W; with W values of 3 and 7 the result is 8.
            return 0.5 * (((pointi.W - point.W) * (pointi.W - point.W)));
        }

        /// <summary>
        /// Calculate the azimuth. Angle in horizontal direction measured from a  North
        /// direction in clockwise. In radians
        /// </summary>
        public static double GetAzimuth(Kpoint center, Kpoint target)
        {
            return GetAzimuth(center.X, center.Y, target);
        }

        /// <summary>
        /// Calculate the azimuth. Angle in horizontal direction measured from a  North
        /// direction in clockwise. In radians
        /// </summary>
        public static double[] GetAzimuth3D(Kpoint center, Kpoint target)
        {
            return GetAzimuth3D(center.X, center.Y, center.Z, target);
        }

        /// <summary>
        /// Calculate the azimuth. Angle in horizontal direction measured from a  North
        /// direction in clockwise. In radians
        /// </summary>
        public static double GetAzimuth(double x, double y, Kpoint pi)
        {
            // Azimuth is measured clockwise from +Y, with px as the east offset and py as the
            // north offset. With px = 1 and py = 1 the result is π/4; with px = -1 and py = 1 it
            // is 2π - π/4 = 7π/4. Coincident points match no branch and return NaN.
            double px = pi.X - x;
            double py = pi.Y - y;
            double az = double.NaN;

            #region Calculate Azimuth
            if (px == 0 && py > 0)
            {
                az = 0;
            }

            if (px == 0 && py < 0)
            {
                az = Math.PI;
            }

            if (px > 0 && py == 0)
            {
                az = Math.PI / 2;
            }

            if (px < 0 && py == 0)
            {
                az = Math.PI + (Math.PI / 2);
            }

            if (px > 0 && py > 0)
            {
                az = Math.Atan(px / py);
            }

            if (px > 0 && py < 0)
            {
                az = Math.PI + Math.Atan(px / py);
            }

            if (px < 0 && py < 0)
            {
                az = Math.PI + Math.Atan(px / py);
            }

            if (px < 0 && py > 0)
            {
                az = (2 * Math.PI) + Math.Atan(px / py);
            }
            #endregion

            #region Correct the azimuth values
            if (az > (2 * Math.PI))
            {
                double res = az / (2 * Math.PI);
                return ((res - Math.Floor(res)) * (2 * Math.PI));
            }
            else
            {
                return (az);
            }
            #endregion

        }

        /// <summary>
        /// Calculate the azimuth. Angle in horizontal direction measured from a  North
        /// direction in clockwise. In radians
        /// </summary>
        public static double[] GetAzimuth3D(double x, double y, double z, Kpoint pi)
        {
            // azz is the angle from +Z: 0 straight up, π/2 level, π straight down. With distXY = 1
            // and pz = -1 it is π - π/4 = 3π/4. A target at the same position leaves azz at NaN.
            // The result is [azimuth, angle from +Z], the layout AzimuthDist's array overload
            // reads.
            double az = GetAzimuth(x, y, pi);
            double distXY = Utils.GetDistanceXY(x, y, pi);
            double pz = pi.Z - z;
            double azz = double.NaN;


            #region Calculate Azimuth Z
            if (distXY == 0 && pz > 0)
            {
                azz = 0;
            }

            if (distXY == 0 && pz < 0)
            {
                azz = Math.PI;
            }

            if (distXY > 0 && pz == 0)
            {
                azz = Math.PI / 2;
            }

            if (distXY < 0 && pz == 0)
            {
                azz = Math.PI + (Math.PI / 2);
            }

            if (distXY > 0 && pz > 0)
            {
                azz = Math.Atan(distXY / pz);
            }

            if (distXY > 0 && pz < 0)
            {
                azz = Math.PI + Math.Atan(distXY / pz);
            }

            if (distXY < 0 && pz < 0)
            {
                azz = Math.PI + Math.Atan(distXY / pz);
            }

            if (distXY < 0 && pz > 0)
            {
                azz = (2 * Math.PI) + Math.Atan(distXY / pz);
            }
            #endregion




            #region Correct the azimuth values
            if (azz > (2 * Math.PI))
            {
                double res = azz / (2 * Math.PI);
                azz = ((res - Math.Floor(res)) * (2 * Math.PI));
            }

            return (new double[] { az, azz });
            #endregion

        }

        /// <summary>
        ///  Get the azimuth between two point in XY plane
        /// </summary>
        public static double GetAzimut(double x, double y, double x1, double y1)
        {
            // Same convention as GetAzimuth, but coincident points return 0 instead of NaN.
            double px = x1 - x;
            double py = y1 - y;

            if (px == 0 && py > 0)
                return 0;

            if (px == 0 && py < 0)
                return Math.PI;

            if (px > 0 && py == 0)
                return (Math.PI / 2);

            if (px < 0 && py == 0)
                return (Math.PI + (Math.PI / 2));

            if (px > 0 && py > 0)
                return Math.Atan(px / py);

            if (px > 0 && py < 0)
                return Math.PI + Math.Atan(px / py);

            if (px < 0 && py < 0)
                return Math.PI + Math.Atan(px / py);

            if (px < 0 && py > 0)
                return ((2 * Math.PI) + Math.Atan(px / py));

            return 0;
        }

        /// <summary>
        /// Wraps only values above 2π into [0, 2π); exactly 2π and negative values come back
        /// unchanged. 5π/2 becomes π/2.
        /// </summary>
        public static double VerifyAzimuth(double az)
        {
            if (az > (2 * Math.PI))
            {
                double res = az / (2 * Math.PI);
                return ((res - Math.Floor(res)) * (2 * Math.PI));
            }
            return az;
        }

        /// <summary>
        /// Sum two azimuth and verify limit values
        /// </summary>
        public static double SumAzimuth(double value, double value2)
        {

            // 3π/2 plus π gives 5π/2, which wraps to π/2.
            return VerifyAzimuth(value + value2);
        }

        /// <summary>
        /// Sum angle and distance to a point
        /// </summary>
        public static Kpoint AzimuthDist(double x, double y, double azi, double dist)
        {
            // Sine feeds X and cosine feeds Y, matching the clockwise-from-north azimuth. Azimuth
            // π/2 with distance 10 moves 10 units along +X. Z and W of the result are 0.
            return new Kpoint(x + Math.Sin(azi) * dist, y + Math.Cos(azi) * dist, 0, 0);
        }

        /// <summary>
        /// Sum angle and distance to a point
        /// </summary>
        public static Kpoint AzimuthDist(Kpoint ptoI, double azi, double dist)
        {
            return new Kpoint(ptoI.X + Math.Sin(azi) * dist, ptoI.Y + Math.Cos(azi) * dist, 0, 0);
        }

        /// <summary>
        /// Sum angle and distance to a point
        /// </summary>
        public static Kpoint AzimuthDist(Kpoint ptoI, double[] azi, double dist)
        {
            // azi is [azimuth, angle from +Z] as returned by GetAzimuth3D. The horizontal reach is
            // dist·sin(azi[1]) and the vertical offset is dist·cos(azi[1]). W of the result is 0.
            double distXY = Math.Sin(azi[1]) * dist;
            return new Kpoint(ptoI.X + Math.Sin(azi[0]) * distXY, ptoI.Y + Math.Cos(azi[0]) * distXY, ptoI.Z + Math.Cos(azi[1]) * dist, 0);
        }
    }

}
