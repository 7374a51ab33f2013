/*
 * Estimates values by simple kriging, using the mean of all data values (_C) as the known mean,
 * and offers variogram tools around it. The constructor scans every pair of points for that mean
 * and for the largest planar distance and half squared difference. CalculateLags, Distances and
 * SemiVariances expose empirical semivariance, and CalculateModelGraphic samples the fitted model.
 * Interpolate asks the inherited Search for neighbours, builds a covariance system from model
 * semivariances, inverts it and returns estimate and standard error. CrossValidation repeats this
 * at each data point with that point left out.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using GeostatisticalServices.Statistics;
using GeostatisticalServices.Geometry;


namespace GeostatisticalServices.Interpolation
{
    /// <summary>
    /// Class to interpolate by Simple Kriging.
    /// </summary>
    public class SimpleKriging : DataSourceInterpolators, IKriging, IInterpolator
    {
        /// <summary>
        /// Per-lag table filled by CalculateLags: lower bound, upper bound, mean distance, mean
        /// semivariance, pair count.
        /// </summary>
        private double[,] mlags;
        /// <summary>
        /// _C is the known mean, computed in the constructor and replaceable through C. maxDistance
        /// and maxVariance are running maxima that are never reset; the constructor and every
        /// Interpolate can raise them.
        /// </summary>
        private double maxDistance = 0,_C = 0, maxVariance = 0,lag;
        private IKrigingModel mmodel;
        /// <summary>
        /// Covariance vector and weights from the most recent Interpolate call.
        /// </summary>
        double[] vectorG,weights;

        /// <summary>
        /// Constructor of class.
        /// </summary>
        /// <param name="data">points</param>
        public SimpleKriging(List<Kpoint> data) : base(data)
        {
            CalculateDistances();
        }

        /// <summary>
        /// Model property.
        /// </summary>
        public IKrigingModel KrigingModel
        {
            get { return this.mmodel; }
            set { this.mmodel = value; }
        }
        public double MaxDistance {
            get { return maxDistance; }
        }
        public double MaxVariance {
            get { return maxVariance; }
        }
        public double ValueLag {
            get { return lag; }
            set { lag = value; }
        }
        public double C
        {
            get { return _C; }
            set { _C = value; }
        }
        /// <summary>
        /// method to calculate the distance between two points.
        /// </summary>
        /// <param name="i">points number</param>
        /// <param name="j">points number</param>
        /// <returns></returns>
        public double Mdistances(int i, int j)
        {
            // Planar distance only; Z does not enter.
            return Math.Sqrt(((Kpoints[i].X - Kpoints[j].X) * (Kpoints[i].X - Kpoints[j].X)) +
                ((Kpoints[i].Y - Kpoints[j].Y) * (Kpoints[i].Y - Kpoints[j].Y)));//distance in the (x,y) plane
        }
        /// <summary>
        /// semivariance
        /// </summary>
        /// <param name="i">point's number</param>
        /// <param name="j">point's number</param>
        /// <returns></returns>
        public double MsemiVarEmp(int i, int j)
        {
            // Example: W values 3 and 7 give 0.5 × 16 = 8.
            return 0.5 * ((Kpoints[i].W - Kpoints[j].W) * (Kpoints[i].W - Kpoints[j].W));
        }

        /// <summary>
        /// Calculate de semivariance between distance-neighbors.
        /// </summary>
        public void CalculateLags(double lag, int nlag, out ArrayList gdist, out ArrayList gsemi)
        {
            // Bins are [i·lag, (i+1)·lag); this uses the lag parameter, not the ValueLag field.
            // Example with lag 10 and nlag 3: a pair 25 apart falls in bin 2, and one 30 apart
            // falls in no bin and is dropped.
            this.mlags = new double[nlag, 5];
            gdist = new ArrayList();
            gsemi = new ArrayList();
            //variables to save the "auxiliars".
            double aux = 0;
            double dis = 0.0;
            double semi = 0.0;
            //Calculate the lag
            for (int i = 0; i < nlag; i++)
            {
                this.mlags[i, 0] = aux;
                this.mlags[i, 1] = aux + lag;
                this.mlags[i, 2] = 0.0;
                this.mlags[i, 3] = 0.0;
                this.mlags[i, 4] = 0.0;
                aux = aux + lag;

            }
            //Add the average distance and average semivariance
            //calculated for each lag.
            for (int n = 0; n < npoints; n++)
            {
                // Each unordered pair is counted once: j starts at n and n == j is skipped.
                for (int j = n; j < npoints; j++)
                {
                    if (n != j)
                    {
                        dis = 0.0; semi = 0.0;
                        dis = Mdistances(n, j);
                        semi = MsemiVarEmp(n, j);
                        for (int i = 0; i < nlag; i++)
                        {
                            if ((dis >= this.mlags[i, 0]) && (dis < this.mlags[i, 1]))
                            {
                                this.mlags[i, 2] = this.mlags[i, 2] + dis;
                                this.mlags[i, 3] = this.mlags[i, 3] + semi;
                                this.mlags[i, 4] = this.mlags[i, 4] + 1;
                                break;
                            }
                        }
                    }//fin dif
                }//fin de for j
            }//Fin del for2
            for (int i = 0; i < nlag; i++)
            {
                // Empty bins get their midpoint distance but are left out of gdist and gsemi.
                // Those lists can therefore be shorter than nlag, and their positions need not
                // match bin indices.
                if (this.mlags[i, 4] > 0)
                {
                    this.mlags[i, 2] = this.mlags[i, 2] / this.mlags[i, 4];
                    this.mlags[i, 3] = this.mlags[i, 3] / this.mlags[i, 4];
                    gdist.Add(this.mlags[i, 2]);
                    gsemi.Add(this.mlags[i, 3]);
                }
                else
                {
                    this.mlags[i, 2] = this.mlags[i, 0] + 0.5 * lag;
                }
            }
        }//FIN clcalculatelags

        /// <summary>
        /// Returns the values to the polygon.
        /// </summary>
        /// <returns></returns>
        public void CalculateModelGraphic(out ArrayList gdistF, out ArrayList gsemiT)
        {
            // Thirty samples from 0 up to 29/30 of maxDistance, e.g. 0, 10, …, 290 when
            // maxDistance is 300. Needs a model to be set.
            double interval = this.maxDistance / 30;
            gdistF = new ArrayList();
            gsemiT = new ArrayList();
            for (int i = 0; i < 30; i++)
            {
                gdistF.Add(interval * i);
                gsemiT.Add(this.mmodel.GetValue(interval * i));
            }
        }//Fin de CalculateModelGraphic

        /// <summary>
        ///Distance between all points
        /// </summary>
        /// <returns></returns>
        public ArrayList Distances()
        {
            // Same pair order as SemiVariances, so entries line up index by index; n points give
            // n(n−1)/2 values.
            ArrayList distances = new ArrayList();
            for (int i = 0; i < npoints; i++)
            {
                for (int j = i; j < npoints; j++)
                {
                    if (j != i)
                    {
                        distances.Add(Mdistances(i, j));
                    }
                }
            }
            return distances;
        }
        /// <summary>
        /// Semivariance between all points
        /// </summary>
        /// <returns></returns>
        public ArrayList SemiVariances()
        {
            ArrayList semis = new ArrayList();
            for (int i = 0; i < npoints; i++)
            {
                for (int j = i; j < npoints; j++)
                {
                    if (j != i)
                    {
                        semis.Add(MsemiVarEmp(i, j));
                    }
                }
            }
            return semis;
        }

        /// <summary>
        /// Interpolate a point in the field.
        /// </summary>
        /// <param name="x">coordinate x</param>
        /// <param name="y">coordinate y</param>
        /// <param name="z">coordinate z</param>
        /// <returns></returns>
        public override double[] Interpolate(double x, double y, double z, bool include)
        {
            List<Kpoint> cpoints;
            Search.ListPointAvailables(out cpoints, x, y, z, include);
            // A single neighbour is returned as is with no error estimate; none gives NaN for
            // both.
            if (cpoints.Count == 1)
            {
                return new double[2] { cpoints[0].W, Double.NaN };
            }
            else if (cpoints.Count == 0)
            {
                return new double[2] { Double.NaN, Double.NaN };
            }//If the number of nearest neighbors is =0, the function returns NaN


            int nPPL = cpoints.Count;
            /*Simple Kriging*/
            double sum = 0;
            vectorG = new double[nPPL];//valores de variabilidad
            weights = new double[nPPL];//pesos

            //Matriz inversa
            double[,] inva = new double[nPPL, nPPL];
            double[,] msemiVarEmp = new double[nPPL, nPPL];
            double[,] msemiVarTeo = new double[nPPL, nPPL];
            double[,] mdistances = new double[nPPL, nPPL];

            CalculateDistancesAround(ref cpoints, ref mdistances, ref msemiVarEmp);
            // Any exception while building or inverting the system makes the whole result NaN.
            try
            {
                GenerateMatrixProximity(nPPL, ref msemiVarTeo, ref inva, ref mdistances);
            }
            catch
            {
                return new double[2] { Double.NaN, Double.NaN };
            }

            for (int i = 0; i < nPPL; i++)
            {
                // Covariance between the target and each neighbour: sill (C0 + C1) minus the model
                // semivariance at their distance.
                this.vectorG[i] = mmodel.C0 + mmodel.C1 - this.mmodel.GetValue(Utils.GetDistance(x, y, z, cpoints[i]));
            }
            // weights = inverse covariance matrix × vectorG.
            for (int kl = 0; kl < nPPL; kl++)
            {
                this.weights[kl] = 0;
                for (int kh = 0; kh < nPPL; kh++)
                {
                    this.weights[kl] = this.weights[kl] + (inva[kl, kh] * this.vectorG[kh]);
                }
            }
            // Residuals from the known mean are weighted and the mean is added back. Example: _C =
            // 10, weights 0.6 and 0.4, values 12 and 7 → 10 + 1.2 − 1.2 = 10.
            for (int i = 0; i < nPPL; i++)
            {
                sum += weights[i] * (cpoints[i].W - _C);
            }
            sum += _C;
            // Kriging variance is sill minus the sum of weight × covariance; its square root
            // becomes the second element.
            double error = 0.0;
            for (int i = 0; i < nPPL; i++)
            {
                error += this.weights[i] * this.vectorG[i];
            }
            error = Math.Sqrt(mmodel.C0 + mmodel.C1 - error);
            return new double[2] { sum, error };
        }

        void CalculateDistancesAround(ref List<Kpoint> cpoints, ref double[,] mdistances, ref double[,] msemiVarEmp)
        {
            // Fills full symmetric matrices, zero diagonal included, for the selected neighbours
            // only.
            for (int i = 0; i < cpoints.Count; i++)
            {
                for (int j = 0; j < cpoints.Count; j++)
                {

                    mdistances[i, j] = Utils.GetDistance(cpoints[i], cpoints[j]);
                    msemiVarEmp[i, j] = Utils.GetSemivariance(cpoints[i], cpoints[j]);
                    if (mdistances[i, j] > maxDistance)
                    {
                        this.maxDistance = mdistances[i, j];
                    }
                    if (msemiVarEmp[i, j] > maxVariance)
                    {
                        this.maxVariance = msemiVarEmp[i, j];

                    }
                }
            }
        }

        /// <summary>
        /// _C becomes the mean of all W values; with no points it is 0/0, i.e. NaN.
        /// </summary>
        void CalculateDistances()
        {
            double dist = 0, semi = 0;
            _C = 0;
            for (int i = 0; i < npoints; i++)
            {
                _C += Kpoints[i].W;
                for (int j = 0; j < npoints; j++)
                {
                    dist = Mdistances(i, j);
                    semi = MsemiVarEmp(i, j);
                    if (dist > maxDistance)
                    {
                        this.maxDistance = dist;
                    }
                    if (semi > maxVariance)
                    {
                        this.maxVariance = semi;

                    }
                }
            }
            _C /= npoints;
        }

        /// <summary>
        /// Builds the covariance matrix as sill minus model semivariance and replaces it with its
        /// inverse. inva must be ref because the inverse is a new array assigned to the parameter.
        /// </summary>
        void GenerateMatrixProximity(int nPn, ref double[,] msemiVarTeo, ref double[,] inva, ref double[,] mdistances)
        {
            for (int i = 0; i < nPn; i++)
            {
                for (int j = 0; j < nPn; j++)
                {
                    msemiVarTeo[i, j] = mmodel.GetValue(mdistances[i, j]);
                    inva[i, j] = mmodel.C0 + mmodel.C1 - mmodel.GetValue(mdistances[i, j]);
                }

            }
            inva = Matrix.ToDoubleArray(Matrix.FromDoubleArray(inva).Invert());

        }

        /// <summary>
        /// Validation of model
        /// </summary>
        /// <returns></returns>
        public override double[] CrossValidation()
        {
            double[] metrics = new double[5];
            double sum = 0, sspe = 0, varErrSum = 0, count = 0, sumvarrel = 0, sumvarZ2 = 0;
            /*Start*/

            for (int j = 0; j < npoints; j++)
            {
                Kpoint point = Kpoints[j];
                // Leave-one-out: include is false, so the point is not among its own neighbours.
                double[] pointInter = Interpolate(point.X, point.Y, point.Z, false);
                // Double.Equals treats NaN as equal to NaN, so this test detects NaN where ==
                // would not.
                if (!pointInter[0].Equals(double.NaN) && !pointInter[1].Equals(double.NaN))
                {
                    point.Zinte = pointInter[0];
                    point.Error = pointInter[1];
                    // Zero error is skipped to avoid dividing by it. The Kpoint's Zinte, Error and
                    // SdtError are written even for points later skipped by this test.
                    if (point.Error != 0)
                    {
                        point.SdtError = point.Zinte - point.W;
                        varErrSum += point.Error * point.Error;
                        sum += point.SdtError;
                        sumvarrel += (point.SdtError) / (point.Error);
                        sumvarZ2 += ((point.SdtError / point.Error) * (point.SdtError / point.Error));
                        sspe += point.SdtError * point.SdtError;
                        count++;
                    }
                }
            }
            // Metrics: RMS error, mean error, root mean kriging variance, mean standardized error,
            // RMS standardized error. Example: errors 1 and −3 give a mean of −1 and an RMS of √5
            // ≈ 2.24. With no usable point the method returns null.
            if (count > 0)
            {
                metrics[0] = Math.Sqrt(sspe / count);
                metrics[1] = sum / count;
                metrics[2] = Math.Sqrt(varErrSum / count);
                metrics[3] = sumvarrel / count;
                metrics[4] = Math.Sqrt(sumvarZ2 / count);
            }
            else return null;
            return metrics;
        }

        public DataSourceInterpolators GetDataSource()
        {
            return this;
        }

        public void SetKrigingModel(IKrigingModel model)
        {
            // Must be called, or KrigingModel set, before Interpolate, CrossValidation or
            // CalculateModelGraphic, which all read the model.
            this.KrigingModel = model;
        }

    }
}
