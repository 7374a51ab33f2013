/*
 * Selects the neighbouring data points used to estimate a value at a location. ListPointAvailables
 * sizes a box around the location from the radii and azimuth (zone), queries the shared QuadTree
 * for points inside it, and filters them through a circle or ellipse test and an angular sector
 * split (ConfigEllipse, CheckSector, VerifyRegion). The box and ellipse are enlarged on up to
 * three passes until Conditions stops asking for more points or a width cap is reached. Each
 * sector then contributes a capped number of its sorted points (evaluteNumPoints). The fields
 * mult, focu1, focu2, distConst and ListToCheck carry state between these steps, so their order of
 * calls matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeostatisticalServices.Geometry;

namespace GeostatisticalServices.Interpolation
{
    /// <summary>
    /// All set data structure
    /// </summary>
    public class SearchData
    {
        /// <summary>
        /// Full point set; returned without any spatial search when it is too small to split into
        /// sectors.
        /// </summary>
        private List<Kpoint> kpoints;               //All list data
        /// <summary>
        /// Result of the last ListPointAvailables call that went through the search; the small-data
        /// shortcut leaves it unchanged.
        /// </summary>
        private List<Kpoint> selectedPoints;        //List of points selected in interpolation process
        /// <summary>
        /// Queried again on every search pass; only what GetData returns after Query is examined.
        /// </summary>
        private QuadTree quadTreeValues;            //Quadtree structure Under when are data collected

        double initialDistanceSearch;               // Initial buffer or search distance
        double azimuth;       //Azimuth regarding to ellipse search
        /// <summary>
        /// Second angle passed with azimuth to Utils.AzimuthDist; zone shifts it by plus and minus
        /// π for the vertical offsets.
        /// </summary>
        public double azimut2 = Math.PI / 2; //calculated in azimuth main 
        double majorRadio;          //Max distance search in buffer
        double minorRadio;          //Min distance search in buffer
        int minPointsPerSector;
        int maxPointsPerSector;
        /// <summary>
        /// Number of angular sectors. CheckSector puts every kept point in sector 0 when this is 1
        /// and otherwise cuts the full turn into this many equal slices. The small-data threshold
        /// is also type × minPointsPerSector.
        /// </summary>
        int type = 1;   //Measures how many circles are to defined

        /// <summary>
        /// Growth factor applied as (1 + mult) to the query box and to both ellipse axes.
        /// ListPointAvailables sets it on each pass, and ConfigEllipse and CheckSector read it, so
        /// it must be set before either runs.
        /// </summary>
        double mult; //Buffer increment per section
        /// <summary>
        /// Written by ConfigEllipse and read by CheckSector; they describe the previous center and
        /// mult until ConfigEllipse runs again.
        /// </summary>
        Kpoint focu1, focu2; //Focus of the ellipse                                      
        double distConst;   //ellipse constant to find points

        /// <summary>
        /// One list per sector; rebuilt at the start of every search pass, so points from an
        /// earlier, smaller pass never carry over.
        /// </summary>
        List<KDistance>[] ListToCheck; //List of points in ellipse search.
        /// <summary>
        /// Vertical radius; zone offsets eight of its twelve corner points by it and MainRange
        /// includes it. Defaults to 0.
        /// </summary>
        public double zRadio = 0;

        /*Properties*/
        public List<Kpoint> SelectedPoints
        {
            get { return selectedPoints; }

            set { selectedPoints = value; }
        }

        public double InitialDistanceSearch
        {
            get { return initialDistanceSearch; }

            set { initialDistanceSearch = value; }
        }
        public int Type
        {
            get { return type; }

            set
            {
                type = value;
                // Resizing drops any points already gathered and leaves one empty list per sector.
                ListToCheck = new List<KDistance>[type];
                for (int i = 0; i < type; i++) ListToCheck[i] = new List<KDistance>();
            }
        }


        /// <summary>
        /// A minimum of 0 turns off widening (Conditions returns false at once) and lets
        /// evaluteNumPoints take up to the maximum from each sector.
        /// </summary>
        public void SetParameters(int minPointsPerSector, int maxPointsPerSector)
        {
            this.minPointsPerSector = minPointsPerSector;
            this.maxPointsPerSector = maxPointsPerSector;
        }

        /// <summary>
        /// ConfigEllipse needs maxRadius ≥ minRadius to get a real focal distance; equal radii make
        /// CheckSector use a plain distance test instead of the ellipse.
        /// </summary>
        public void SetAniso(double azimuth, double minRadius, double maxRadius)
        {
            this.azimuth = azimuth;
            this.minorRadio = minRadius;
            this.majorRadio = maxRadius;
        }

        public List<Kpoint> Kpoints
        {
            get { return kpoints; }
            set { kpoints = value; }
        }

        public QuadTree QuadTreeValues
        {
            get { return quadTreeValues; }
            set { quadTreeValues = value; }
        }

        public double Azimuth
        {
            get { return azimuth; }
            set { azimuth = value; }
        }

        //Constructor
        public SearchData() { }

        public SearchData(List<Kpoint> points, QuadTree quadTree, double[] extent)
        {
            this.quadTreeValues = quadTree;
            this.kpoints = points;
            // Defaults: at least 2 and at most 5 points per sector, one sector.
            minPointsPerSector = 2;
            maxPointsPerSector = 5;
            Type = 1; //1 circle, 2 quadrant, 4 sector
            // Both radii get this value, so the default search is a circle, not an ellipse.
            this.InitialDistanceSearch = (extent[3] - extent[0]) * 0.5;
            majorRadio = initialDistanceSearch;//major radio
            minorRadio = initialDistanceSearch;//minor radio
        }


        /// <summary>
        /// To define conditions
        /// </summary>
        /// <param name="center"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        private bool Conditions(Kpoint center, List<Kpoint> points, bool include)
        {
            // Fills the sector lists through CheckSector, sorts each, and returns true when the
            // search should widen. Example with type 4 and minimum 2: fewer than 8 candidates →
            // true; 8 or more points kept across all sectors → false, even if one sector is empty,
            // because only the total is compared.
            foreach (Kpoint p in points)
            {
                CheckSector(center, p, include);
            }
            int sum = 0;
            for (int i = 0; i < type; i++)
            {
                sum += ListToCheck[i].Count;
                ListToCheck[i].Sort();
            }
            if (minPointsPerSector == 0)
            {
                return false;
            }
            if (points.Count < minPointsPerSector * type)
            {
                return true;
            }
            if (sum >= minPointsPerSector * type)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// List of points in the ellipse search
        /// </summary>
        /// <param name="cpointsF">points with equal WLS search */
        /// </param>
        public void ListPointAvailables(out List<Kpoint> cpointsF, double x, double y, double z, bool includePoint)
        {
            Kpoint center = new Kpoint(x, y, z, 0);
            // Too few points for every sector to reach its minimum, e.g. 8 or fewer when type is 4
            // and the minimum is 2. With includePoint the caller receives the kpoints list itself,
            // not a copy.
            if (kpoints.Count <= type * minPointsPerSector)
            {
                if (includePoint) cpointsF = kpoints;
                else
                {
                    cpointsF = new List<Kpoint>();
                    foreach (Kpoint p in kpoints)
                    {
                        if (p == center) continue;
                        else cpointsF.Add(p);
                    }
                }
                return;
            }

            // Full widths of the search zone; halved below to give the box half-widths around the
            // center.
            double[] intervals = zone(center);
            double wx = intervals[0] / 2;
            double wy = intervals[1] / 2;
            double wz = intervals[2] / 2;
            double c1x, c1y, c2y, c2x, c2z, c1z;
            c1x = Double.NaN; c1y = Double.NaN; c2y = Double.NaN; c2x = Double.NaN; c2z = Double.NaN; c1z = Double.NaN;
            int loop = 0;
            double add = 0.1;

            // Growth per pass is mult = loop × add with add stepping 0.1, 1.1, 2.1, giving mult 0,
            // 1.1 and 4.2. Box widths are therefore 1, 2.1 and 5.2 times intervals[0]. The while
            // test stops once the width reaches 5 times intervals[0], so there are at most three
            // passes, and only one if intervals[0] is 0.
            do
            {
                ListToCheck = new List<KDistance>[type];
                for (int i = 0; i < type; i++) ListToCheck[i] = new List<KDistance>();

                mult = loop * add;
                // Clean, Query and GetData run in that order on every pass; only the GetData
                // result feeds Conditions.
                quadTreeValues.Clean();
                c1x = x - (wx * (1 + mult));
                c1y = y - (wy * (1 + mult));
                c1z = z - (wz * (1 + mult));
                c2x = x + (wx * (1 + mult));
                c2y = y + (wy * (1 + mult));
                c2z = z + (wz * (1 + mult));
                Interval xpr = new Interval(c1x, c2x);
                Interval ypr = new Interval(c1y, c2y);
                Interval zpr = new Interval(c1z, c2z);
                Interval2D boundRegion = new Interval2D(xpr, ypr, zpr);
                quadTreeValues.Query(boundRegion);
                add++;
                loop++;
                if (loop > 1) intervals[1] = 0;
                // Must follow the mult update and precede Conditions, whose CheckSector calls read
                // the foci set here.
                ConfigEllipse(center);
            } while (Conditions(center, quadTreeValues.GetData(), includePoint) && intervals[0] * 5 > Math.Abs(c2x - c1x));
            cpointsF = new List<Kpoint>();
            // Each sector contributes, in the sorted order Conditions left, at most
            // evaluteNumPoints entries and never more than it holds.
            for (int i = 0; i < type; i++)
            {
                int maxPoints = evaluteNumPoints(loop, ListToCheck[i].Count);
                for (int j = 0; j < ListToCheck[i].Count && j < maxPoints; j++)
                {
                    cpointsF.Add(ListToCheck[i][j].point);
                }
            }
            selectedPoints = cpointsF;
        }

        /// <summary>
        /// Per-sector limit. With minimum 0, or when the first pass was enough, it is min(found,
        /// max); after a widened search it is minPointsPerSector whatever was found. Example with
        /// minimum 2 and maximum 5: 7 found on pass 1 → 5; 7 found on pass 2 → 2.
        /// </summary>
        private int evaluteNumPoints(int loop, int numPointFoundPerSector)
        {
            if (this.minPointsPerSector == 0 && numPointFoundPerSector >= this.maxPointsPerSector)
            {
                return maxPointsPerSector;
            }
            if (this.minPointsPerSector == 0 && numPointFoundPerSector <= this.maxPointsPerSector)
            {
                return numPointFoundPerSector;
            }
            if (loop == 1 && numPointFoundPerSector <= this.maxPointsPerSector)
            {
                return numPointFoundPerSector;
            }
            if (loop == 1 && numPointFoundPerSector >= this.maxPointsPerSector)
            {
                return maxPointsPerSector;
            }
            if (loop > 1 && numPointFoundPerSector >= this.minPointsPerSector && numPointFoundPerSector <= this.maxPointsPerSector)
            {
                return minPointsPerSector;
            }
            else
            {
                if (loop > 1)
                {
                    return minPointsPerSector;
                }
                else return minPointsPerSector;
            }
        }

        private double MainRange()
        {
            // Length of the vector of the three radii, e.g. 3, 4 and 0 give 5.
            return Math.Sqrt(majorRadio * majorRadio + minorRadio * minorRadio + zRadio * zRadio);
        }

        double[] zone(Kpoint center)
        {
            // Builds twelve points with Utils.AzimuthDist. It goes ± majorRadio along azimuth,
            // then ± minorRadio at right angles at each end (four points), then offsets each of
            // those by zRadio with the second angle shifted by ±π (eight more). It returns the X,
            // Y and Z spread (Max − Min) of those twelve points.
            Kpoint focus1 = Utils.AzimuthDist(center, new double[] { azimuth, azimut2 }, majorRadio);
            Kpoint focus2 = Utils.AzimuthDist(focus1, new double[] { azimuth + Math.PI / 2, azimut2 }, minorRadio);
            Kpoint focus3 = Utils.AzimuthDist(focus1, new double[] { azimuth - Math.PI / 2, azimut2 }, minorRadio);
            Kpoint focus5 = Utils.AzimuthDist(center, new double[] { azimuth, azimut2 }, -majorRadio);
            Kpoint focus6 = Utils.AzimuthDist(focus5, new double[] { azimuth + Math.PI / 2, azimut2 }, minorRadio);
            Kpoint focus7 = Utils.AzimuthDist(focus5, new double[] { azimuth - Math.PI / 2, azimut2 }, minorRadio);

            Kpoint focus22 = Utils.AzimuthDist(focus2, new double[] { azimuth + Math.PI / 2, azimut2 + Math.PI }, zRadio);
            Kpoint focus22m = Utils.AzimuthDist(focus2, new double[] { azimuth + Math.PI / 2, azimut2 - Math.PI }, zRadio);
            Kpoint focus33 = Utils.AzimuthDist(focus3, new double[] { azimuth - Math.PI / 2, azimut2 + Math.PI }, zRadio);
            Kpoint focus33m = Utils.AzimuthDist(focus3, new double[] { azimuth - Math.PI / 2, azimut2 - Math.PI }, zRadio);
            Kpoint focus66 = Utils.AzimuthDist(focus6, new double[] { azimuth + Math.PI / 2, azimut2 + Math.PI }, zRadio);
            Kpoint focus66m = Utils.AzimuthDist(focus6, new double[] { azimuth + Math.PI / 2, azimut2 - Math.PI }, zRadio);
            Kpoint focus77 = Utils.AzimuthDist(focus7, new double[] { azimuth - Math.PI / 2, azimut2 + Math.PI }, zRadio);
            Kpoint focus77m = Utils.AzimuthDist(focus7, new double[] { azimuth - Math.PI / 2, azimut2 - Math.PI }, zRadio);

            Stat zInterval = new Stat(false);
            zInterval += new Stat(focus2.Z);
            zInterval += new Stat(focus3.Z);
            zInterval += new Stat(focus6.Z);
            zInterval += new Stat(focus7.Z);
            zInterval += new Stat(focus22.Z);
            zInterval += new Stat(focus22m.Z);
            zInterval += new Stat(focus33.Z);
            zInterval += new Stat(focus33m.Z);
            zInterval += new Stat(focus66.Z);
            zInterval += new Stat(focus66m.Z);
            zInterval += new Stat(focus77.Z);
            zInterval += new Stat(focus77m.Z);

            Stat xInterval = new Stat(false);
            xInterval += new Stat(focus2.X);
            xInterval += new Stat(focus3.X);
            xInterval += new Stat(focus6.X);
            xInterval += new Stat(focus7.X);
            xInterval += new Stat(focus22.X);
            xInterval += new Stat(focus22m.X);
            xInterval += new Stat(focus33.X);
            xInterval += new Stat(focus33m.X);
            xInterval += new Stat(focus66.X);
            xInterval += new Stat(focus66m.X);
            xInterval += new Stat(focus77.X);
            xInterval += new Stat(focus77m.X);

            Stat yInterval = new Stat(false);
            yInterval += new Stat(focus2.Y);
            yInterval += new Stat(focus3.Y);
            yInterval += new Stat(focus6.Y);
            yInterval += new Stat(focus7.Y);
            yInterval += new Stat(focus22.Y);
            yInterval += new Stat(focus22m.Y);
            yInterval += new Stat(focus33.Y);
            yInterval += new Stat(focus33m.Y);
            yInterval += new Stat(focus66.Y);
            yInterval += new Stat(focus66m.Y);
            yInterval += new Stat(focus77.Y);
            yInterval += new Stat(focus77m.Y);
            return new double[] { xInterval.Max - xInterval.Min, yInterval.Max - yInterval.Min, zInterval.Max - zInterval.Min };
        }

        private void ConfigEllipse(Kpoint center)
        {
            // With a = majorRadio(1+mult) and b = minorRadio(1+mult), the foci lie ±√(a²−b²) along
            // azimuth and distConst is 2a. A point is inside when its two focus distances sum to
            // at most 2a. Example: a = 5, b = 3 gives foci 4 either side and distConst 10.
            double majorAxis = majorRadio * (1 + mult);
            double minorAxis = minorRadio * (1 + mult);
            double dis2foc = Math.Sqrt((majorAxis * majorAxis) - (minorAxis * minorAxis));
            focu1 = Utils.AzimuthDist(center, azimuth, dis2foc);
            focu2 = Utils.AzimuthDist(center, azimuth, -1 * dis2foc);
            distConst = 2 * majorAxis;
        }

        private void CheckSector(Kpoint center, Kpoint target, bool include)
        {
            // The center itself is left out when include is false, as in leave-one-out checks.
            if (center == target && !include)
            {
                return;
            }
            double majorAxis = majorRadio * (1 + mult);
            double minorAxis = minorRadio * (1 + mult);
            double distance = Utils.GetDistance(target, center);
            double dist2f = Utils.GetDistance(focu2, target) + Utils.GetDistance(focu1, target);
            double arAzimuth = Utils.GetAzimuth(center, target);
            if (type == 1)
            {
                // Exact equality of the scaled axes selects the circular test; otherwise the
                // ellipse test set up by ConfigEllipse applies.
                if (minorAxis == majorAxis)
                {
                    if (distance > majorAxis)// check range
                    {
                        return;
                    }
                }
                else
                {
                    if (dist2f > distConst)// check semiEllipse
                    {
                        return;
                    }
                }
                ListToCheck[0].Add(new KDistance(distance, arAzimuth, target));
                return;
            }
            if (minorAxis == majorAxis)
            {
                if (distance > majorAxis)// check range
                {
                    return;
                }
            }
            else
            {
                if (dist2f > distConst)// check semiEllipse
                {
                    return;
                }
            }

            // Slices start at azimuth and step 2π/type. With type 4, i takes 0, π/2, π and 3π/2,
            // and k runs 0 to 3. A point joins every slice that VerifyRegion accepts.
            int k = 0; //for sector
            double alpha = 2 * Math.PI;
            double i = 0;
            while (i < alpha)
            {
                if (VerifyRegion(this.azimuth + i, this.azimuth + (i + (alpha / this.type)), arAzimuth))
                {
                    ListToCheck[k].Add(new KDistance(distance, arAzimuth, target));
                }
                k++;
                i += alpha / this.type;
            }
        }

        /// <summary>
        /// Tests whether target lies in the slice (az1, az2] after both bounds pass through
        /// Utils.VerifyAzimuth; target itself is not passed through it. When miaz1 &gt; miaz2 the
        /// slice wraps past a full turn. Example: miaz1 = 7π/4 ≈ 5.50 and miaz2 = π/4, target 0.1 →
        /// 6.38, which lies in (5.50, 7.07], so the result is true.
        /// </summary>
        public bool VerifyRegion(double az1, double az2, double target)
        {

            double miaz1 = Utils.VerifyAzimuth(az1);
            double miaz2 = Utils.VerifyAzimuth(az2);
            double alpha = 2 * Math.PI;
            // Target equal to the upper bound, raw or shifted by a full turn, counts as inside.
            if (target == az2 || target + alpha == miaz2) return true;
            if (miaz1 > miaz2)
            {
                if (target > 3 * Math.PI / 2 && target > miaz1)
                {
                    return (miaz1 < target && target <= miaz2 + alpha);
                }
                else
                {
                    return (miaz1 < target + alpha && target + alpha <= miaz2 + alpha);
                }
            }
            else
            {
                return (miaz1 < target && target <= miaz2);
            }
        }
    }
}
