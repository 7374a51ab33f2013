/*
 * Kpoint is a sample point with plane coordinates X and Y, a Z value, the sampled value W that the
 * kriging code works on, and slots for interpolation results. KDistance pairs a Kpoint with a
 * distance and an azimuth and orders by distance alone, so a list of them sorts nearest first.
 */
using System;

namespace GeostatisticalServices.Geometry
{
    /// <summary>
    /// Point on the map
    /// </summary>
    public struct Kpoint : ICloneable
    {
        /// <summary>
        /// X and Y feed every distance calculation; W is the value whose semivariance and estimate
        /// the interpolator computes.
        /// </summary>
        public double X, Y, Z, W;
        /// <summary>
        /// These start at zero; cross-validation fills them with the estimate, the kriging error,
        /// and the estimate minus W.
        /// </summary>
        public double Zinte, Error, SdtError;
        public long id;

        // Constructor
        public Kpoint(double X, double Y, double Z, double W)
        {
            this.X = X;
            this.Y = Y;
            this.Z = Z;
            this.W = W;
            this.id = 0;
            this.Zinte = 0;
            this.Error = 0;
            this.SdtError = 0;
        }
        /// <summary>
        /// Same as the four-value constructor, but also records the id.
        /// </summary>
        public Kpoint(double X, double Y, double Z, double W, long id)
        {
            this.X = X;
            this.Y = Y;
            this.W = W;
            this.Z = Z;
            this.id = id;
            this.Zinte = 0;
            this.Error = 0;
            this.SdtError = 0;
        }

        #region ICloneable Members

        /// <summary>
        /// Copies every field, including the result fields, and returns the copy boxed as object.
        /// </summary>
        public object Clone()
        {
            Kpoint newp = new Kpoint(this.X, this.Y, this.Z,this.W,this.id);
            newp.Zinte = this.Zinte;
            newp.Error = this.Error;
            newp.SdtError = this.SdtError;
            return newp;
        }

        /// <summary>
        /// Exact comparison of X, Y and Z; W, id and the result fields do not take part.
        /// </summary>
        public static bool operator ==(Kpoint c1, Kpoint c2)
        {
            return ((c1.X == c2.X) && (c1.Y == c2.Y) && (c1.Z == c2.Z));
        }
        public static bool operator !=(Kpoint c1, Kpoint c2)
        {
            return !(c1 == c2);
        }
        public static Kpoint operator +(Kpoint c1, Kpoint c2)
        {
            return new Kpoint(c1.X + c2.X, c1.Y + c2.Y, c1.Z + c2.Z, c1.W + c2.W);
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null ||
                    obj.GetType() != typeof(Kpoint))
                return false;
            Kpoint o = (Kpoint)obj;
            return ((this.X == o.X) && (this.Y == o.Y) && (this.Z == o.Z));

        }
        /// <summary>
        /// Convert.ToInt32 rounds each coordinate to the nearest integer, and the three are XORed,
        /// so points equal under == hash alike; a coordinate outside the Int32 range makes
        /// Convert.ToInt32 throw OverflowException.
        /// </summary>
        public override int GetHashCode()
        {
            return ((System.Convert.ToInt32(this.X) ^
                    System.Convert.ToInt32(this.Y) ^ System.Convert.ToInt32(this.Z)));
        }



        /// <summary>
        /// Scales the point in place to unit length over all four components and returns the length
        /// it had before; at or below epsilon every component becomes zero and 0 is returned.
        /// Example: (3,4,0,0) has length 5, becomes (0.6,0.8,0,0) and returns 5.
        /// </summary>
        public Double Normalize(double epsilon = 0.000001)
        {

            double length = Length();
            
                if (length > epsilon)
                {
                    double inv = 1.0f / length;
                    X *= inv;
                    Y *= inv;
                    Z *= inv;
                    W *= inv;
                }
                else
                {
                    length = 0;
                    X = 0;
                    Y = 0;
                    Z = 0;
                    W = 0;
                }
            
            return length;
        }

        /// <summary>
        /// Euclidean norm over X, Y, Z and W together.
        /// </summary>
        public Double Length()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
        }
    }

    /// <summary>
    /// Point on the map Distance
    /// </summary>
    public struct KDistance : IComparable
    {
        private double distance;
        public double azimuth;
        public Kpoint point;
        public double Distance
        {
            set
            {
                this.distance = value;
            }
            get
            {
                return this.distance;
            }
        }

        public KDistance(double distance, double azimuth, Kpoint p)
        {
            this.distance = distance;
            this.azimuth = azimuth;
            this.point = p;
        }

        #region IComparable
        /// <summary>
        /// Orders by distance only; any instance is greater than null, and an object that is not a
        /// KDistance makes the cast throw InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            KDistance op2 = (KDistance)obj;
            return (this.distance.CompareTo(op2.distance));
        }

        // igualdad grid

        public static bool operator ==(KDistance c1, KDistance c2)
        {
            // Compares distance alone, whereas Equals below uses ValueType field comparison, which
            // also looks at azimuth and point.
            return c1.distance == c2.distance;
        }

        public static bool operator !=(KDistance c1, KDistance c2)
        {
            return !(c1 == c2);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return -1;
        }

        #endregion

    }

}
