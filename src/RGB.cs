/*
 * RGB keeps one Stat per channel; the int constructor starts each channel from new Stat(false) and
 * adds a Stat built from that component.
 */
namespace GeostatisticalServices.Geometry
{
    /// <summary>
    /// Definition of RGB Colors.
    /// </summary>
    public struct RGB
    {
        public Stat R;
        public Stat B;
        public Stat G;
        public RGB(bool v)
        {
            this.R = new Stat(false);
            this.B = new Stat(false);
            this.G = new Stat(false);
        }
        public RGB(int r, int g, int b)
        {

            this.R = new Stat(false);
            this.B = new Stat(false);
            this.G = new Stat(false);
            this.R += new Stat(r);
            this.B += new Stat(b);
            this.G += new Stat(g);
        }

        RGB(RGB c, RGB d)
        {
            R = c.R + d.R;
            B = c.B + d.B;
            G = c.G + d.G;
        }

        /// <summary>
        /// Combines two colors channel by channel through the private constructor, which applies
        /// Stat's own + operator.
        /// </summary>
        public static RGB operator +(RGB c1, RGB c2)
        {
            return (new RGB(c1, c2));
        }

    }

}
