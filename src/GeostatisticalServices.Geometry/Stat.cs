using System;

namespace GeostatisticalServices.Geometry
{
    /// <summary>
    /// Running statistic: the smallest and largest of the values combined.
    /// </summary>
    public struct Stat
    {
        public double Min;
        public double Max;

        // Empty statistic
        public Stat(bool v)
        {
            this.Min = Double.MaxValue;
            this.Max = Double.MinValue;
        }

        // Statistic of one value
        public Stat(double value)
        {
            this.Min = value;
            this.Max = value;
        }

        public static Stat operator +(Stat s1, Stat s2)
        {
            Stat s = new Stat(false);
            s.Min = Math.Min(s1.Min, s2.Min);
            s.Max = Math.Max(s1.Max, s2.Max);
            return s;
        }
    }
}
