/*
 * Universal kriging over the data points, with the mean allowed to drift linearly in X and Y. The
 * constructor scans all point pairs for the largest distance and semivariance; CalculateLags bins
 * pairs into an empirical semivariogram, and a model set through KrigingModel or SetKrigingModel
 * must be in place before Interpolate, CalculateModelGraphic or CrossValidation run. Interpolate
 * takes neighbours from Search, builds the bordered kriging matrix, multiplies its inverse by the
 * target's semivariance vector and returns the estimate and error. maxDistance and maxVariance
 * only grow, and vectorG and weights are overwritten by each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GeostatisticalServices.Geometry;
using GeostatisticalServices.Statistics;

namespace GeostatisticalServices.Interpolation
{
    // Universal Kriging
    public class UniversalKriging : DataSourceInterpolators, IKriging, IInterpolator
    {
        /// <summary>
        /// One row per lag: lower bound, upper bound, summed then mean distance, summed then mean
        /// semivariance, pair count.
        /// </summary>
        private double[,] mlags;
        /// <summary>
        /// Raised by the constructor and again by every Interpolate call; never reset.
        /// </summary>
        private double maxDistance;
        private double maxVariance;
        /// <summary>
        /// Stored through ValueLag; CalculateLags uses its own lag argument instead.
        /// </summary>
        private double lag;
        private IKrigingModel mmodel;

        //Datos que se necesitan en la estimación
        private double[] vectorG;
        private double[] weights;

        public UniversalKriging(List<Kpoint> data)
            : base(data)
        {
            CalculateDistances();
        }

        public IKrigingModel KrigingModel
        {
            get { return mmodel; }
            set { mmodel = value; }
        }

        public double MaxDistance
        {
            get { return maxDistance; }
        }

        public double MaxVariance
        {
            get { return maxVariance; }
        }

        #region Properties
        public double ValueLag
        {
            get
            {
                return this.lag;
            }
            set
            {
                this.lag = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Plane distance between data points i and j, ignoring Z. Example: (0,0) and (3,4) give 5.
        /// </summary>
        public double Mdistances(int i, int j)
        {
            return Math.Sqrt(((this.Kpoints[i].X - this.Kpoints[j].X) * (this.Kpoints[i].X - this.Kpoints[j].X)) + ((this.Kpoints[i].Y - this.Kpoints[j].Y) * (this.Kpoints[i].Y - this.Kpoints[j].Y)));
        }

        /// <summary>
        /// Half the squared difference of W. Example: W values 2 and 6 give 0.5·16 = 8.
        /// </summary>
        public double MsemiVarEmp(int i, int j)
        {
            return 0.5 * (((this.Kpoints[i].W - this.Kpoints[j].W) * (this.Kpoints[i].W - this.Kpoints[j].W)));
        }

        /// <summary>
        /// Each unordered pair is counted once and put into the lag whose half-open range [lower,
        /// upper) holds its distance. Example: lag 10, nlag 3 gives [0,10), [10,20), [20,30); a
        /// pair 25 apart goes into the third lag, and one 30 apart is dropped.
        /// </summary>
        public void CalculateLags(double lag, int nlag, out ArrayList gdist, out ArrayList gsemi)
        {
            mlags = new double[nlag, 5];
            gdist = new ArrayList();
            gsemi = new ArrayList();

            double auxliminf = 0;

            #region Create Lags

            for (int i = 0; i < nlag; i++)
            {
                mlags[i, 0] = auxliminf;
                mlags[i, 1] = auxliminf + lag;
                mlags[i, 2] = 0;
                mlags[i, 3] = 0;
                mlags[i, 4] = 0;
                auxliminf = auxliminf + lag;
            }

            #endregion

            for (int i = 0; i < this.npoints; i++)
            {
                for (int n = i; n < this.npoints; n++)
                {
                    if (i != n)
                    {
                        double dist = 0;
                        double gamae = 0;
                        dist = Mdistances(i, n);
                        gamae = MsemiVarEmp(i, n);

                        #region Check Distances and Variance
                        for (int j = 0; j < nlag; j++)
                        {
                            if (dist >= mlags[j, 0] && dist < mlags[j, 1])
                            {
                                mlags[j, 2] += dist;
                                mlags[j, 3] += gamae;
                                mlags[j, 4]++;
                            }
                        }

                        #endregion
                    }

                }
            }

            #region Get Average
            // Only lags with at least one pair are added to gdist and gsemi, so the two lists can
            // be shorter than nlag while staying in step.
            for (int i = 0; i < nlag; i++)
            {
                if (mlags[i, 4] > 0)
                {
                    mlags[i, 2] = mlags[i, 2] / mlags[i, 4];
                    mlags[i, 3] = mlags[i, 3] / mlags[i, 4];
                    gdist.Add(mlags[i, 2]);
                    gsemi.Add(mlags[i, 3]);
                }
                else
                {
                    // An empty lag keeps its midpoint as a nominal distance in mlags only.
                    mlags[i, 2] = mlags[i, 0] + (0.5 * lag);
                }
                
                
            }
            #endregion
        }

        /// <summary>
        /// Samples the model at 30 evenly spaced distances from 0 up to 29/30 of maxDistance.
        /// Example: maxDistance 300 gives 0, 10, …, 290.
        /// </summary>
        public void CalculateModelGraphic(out ArrayList gdistF, out ArrayList gsemiT)
        {
            double k = maxDistance / 30;
            gdistF = new ArrayList();
            gsemiT = new ArrayList();

            for (int i = 0; i < 30; i++)
            {
                gdistF.Add(k * i);
                gsemiT.Add(this.mmodel.GetValue(k * i));
            }
        }

        /// <summary>
        /// Pairs are visited in the same order as in SemiVariances, so entry k of both lists
        /// belongs to the same pair.
        /// </summary>
        public ArrayList Distances()
        {
            ArrayList dist = new ArrayList();

            for (int i = 0; i < this.npoints; i++)
            {
                for (int n = i; n < this.npoints; n++)
                {
                    if (i != n)
                    {
                        dist.Add(Mdistances(i, n));
                    }

                }
            }
            return dist;
        }

        public ArrayList SemiVariances()
        {
            ArrayList svar = new ArrayList();

            for (int i = 0; i < this.npoints; i++)
            {
                for (int n = i; n < this.npoints; n++)
                {
                    if (i != n)
                    {
                        svar.Add(MsemiVarEmp(i, n));
                    }

                }
            }
            return svar;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A single neighbour returns its own W with a NaN error, and none returns two NaNs.
        /// </summary>
        public override double[] Interpolate(double x, double y, double z, bool include)
        {
            List<Kpoint> cpointsF;
            Search.ListPointAvailables(out cpointsF, x, y, z, include);

            if (cpointsF.Count == 1)
                return new double[] { cpointsF[0].W, double.NaN };

            if (cpointsF.Count == 0)
                return new double[] { double.NaN, double.NaN };

            int nPn = cpointsF.Count;

            double est = 0;

            // The system has nPn weights plus three constraint entries: the unbiasedness
            // multiplier and the two drift terms for X and Y.
            vectorG = new double[nPn + 3];
            weights = new double[nPn + 3];

            vectorG[nPn] = 1;

            //Matrices Availables
            double[,] mdistances = new double[nPn + 3, nPn + 3];
            double[,] msemiVarEmp = new double[nPn + 3, nPn + 3];
            double[,] msemiVarTeo = new double[nPn + 3, nPn + 3];
            // Filled with the full kriging matrix, then replaced by the result of inverting it.
            double[,] inva = new double[nPn + 3, nPn + 3];

            //Calculate Distances Around

            CalculateDistancesAround(ref cpointsF, ref mdistances, ref msemiVarEmp);
            // Any exception while building or inverting the matrix makes the point unestimable,
            // reported as two NaNs.
            try
            {

                GenerateMatrixProximity(nPn, ref msemiVarTeo, ref inva, ref mdistances, ref cpointsF);
            }
            catch  
            {
                return new double[] { double.NaN, double.NaN };
                
            }
            
            
            for (int i = 0; i < nPn; i++)
            {
                // Right-hand side: model semivariance from the target to each neighbour, measured
                // in the XY plane, since GetDistance ignores z.
                vectorG[i] = this.mmodel.GetValue(Utils.GetDistance(x, y, z, cpointsF[i]));
            }
            // The drift rows require the weights to sum to 1 and to reproduce the target's x and
            // y.
            vectorG[nPn] = 1;
            vectorG[nPn + 1] = x;
            vectorG[nPn + 2] = y;


            // weights = inverse × vectorG; the last three entries are multipliers, not data
            // weights.
            for (int i = 0; i < nPn + 3; i++)
            {
                weights[i] = 0;
                for (int j = 0; j < nPn + 3; j++)
                {
                    weights[i] += inva[i, j] * vectorG[j];
                }
            }

            // Only the first nPn weights multiply sample values.
            for (int i = 0; i < nPn; i++)
            {
                est += weights[i] * cpointsF[i].W;
            }

            double error = 0;

            // The kriging variance is the dot product of all nPn+3 weights with vectorG; a
            // negative sum gives a NaN error from Math.Sqrt.
            for (int i = 0; i <= nPn + 2; i++)
            {
                error = error + (weights[i] * vectorG[i]);
            }
            error = Math.Sqrt(error);

            return new double[] { est, error };
        }

        /// <summary>
        /// Fills only the top-left nPn×nPn block, and raises maxDistance and maxVariance as a side
        /// effect.
        /// </summary>
        private void CalculateDistancesAround(ref List<Kpoint> cpoints, ref double[,] mdistances, ref double[,] msemiVarEmp)
        {
            for (int i = 0; i < cpoints.Count; i++)
            {

                for (int j = 0; j < cpoints.Count; j++)
                {
                    mdistances[i, j] = Utils.GetDistance(cpoints[i], cpoints[j]);
                    msemiVarEmp[i, j] = Utils.GetSemivariance(cpoints[i], cpoints[j]);

                    if (mdistances[i, j] > maxDistance)
                    {
                        maxDistance = mdistances[i, j];
                    }
                    if (msemiVarEmp[i, j] > maxVariance)
                    {
                        maxVariance = msemiVarEmp[i, j];
                    }

                }
            }
        }

        /// <summary>
        /// Visits every ordered pair, including i = j, which contributes zero.
        /// </summary>
        private void CalculateDistances()
        {
            for (int i = 0; i < this.npoints; i++)
            {
                for (int j = 0; j < this.npoints; j++)
                {

                    double dist = Mdistances(i, j);
                    double var = MsemiVarEmp(i, j);
                    if (dist > maxDistance)
                    {
                        maxDistance = dist;
                    }
                    if (var > maxVariance)
                    {
                        maxVariance = var;
                    }

                }
            }
        }

        /// <summary>
        /// Layout for nPn = 2: rows [γ11 γ12 1 x1 y1], [γ21 γ22 1 x2 y2], [1 1 0 0 0], [x1 x2 0 0
        /// 0], [y1 y2 0 0 0], with γ taken from the model; the lower-right zeros come from array
        /// initialisation.
        /// </summary>
        private void GenerateMatrixProximity(int nPn, ref double[,] msemiVarTeo, ref double[,] inva, ref double[,] mdistances, ref List<Kpoint> cpointsF)
        {
            for (int i = 0; i <= nPn; i++)
            {
                msemiVarTeo[i, nPn] = 1;
                if (i < nPn)
                {
                    inva[i, nPn + 1] = cpointsF[i].X;
                    inva[i, nPn + 2] = cpointsF[i].Y;
                }


                inva[i, nPn] = 1;

            }

            for (int i = 0; i <= nPn; i++)
            {
                msemiVarTeo[nPn, i] = 1;
                inva[nPn, i] = 1;
                if (i < nPn)
                {
                    inva[nPn + 1, i] = cpointsF[i].X;
                    inva[nPn + 2, i] = cpointsF[i].Y;
                }
            }

            msemiVarTeo[nPn, nPn] = 0;
            inva[nPn, nPn] = 0;

            for (int i = 0; i < nPn; i++)
            {
                for (int j = 0; j < nPn; j++)
                {
                    msemiVarTeo[i, j] = this.mmodel.GetValue(mdistances[i, j]);
                    inva[i, j] = this.mmodel.GetValue(mdistances[i, j]);
                }
            }

            // inva is passed by ref, so the caller receives this inverted array.
            inva = Matrix.ToDoubleArray(Matrix.FromDoubleArray(inva).Invert());
        }
        #endregion

        /// <summary>
        /// Calls Interpolate at each data point with include false and skips results with a NaN or
        /// a zero error. The metrics are RMS error, mean error, root mean kriging variance, mean
        /// standardized error and RMS standardized error. Example: errors +1 and −1 with kriging
        /// error 2 give 1, 0, 2, 0, 0.5. Returns null when no point qualifies.
        /// </summary>
        public override double[] CrossValidation()
        {
            double[] metrics = new double[5];
            double sumSquaredError = 0;
            double sumError = 0;
            int points = 0;
            double varErrSum = 0, sumStandardizedError = 0, sumStandardizedError2= 0;

            for (int p = 0; p < this.npoints; p++)
            {
                Kpoint c = this.Kpoints[p];
                double[] res = this.Interpolate(c.X, c.Y, c.Z, false);
                
                // double.Equals treats NaN as equal to NaN, unlike ==, so this test works.
                if (!(res[0].Equals(double.NaN)) && !(res[1].Equals(double.NaN)))
                {
                    c.Zinte = res[0];
                    c.Error = res[1];

                    if (c.Error != 0)
                    {
                        c.SdtError = c.Zinte - c.W;

                        varErrSum += c.Error * c.Error;
                        sumError += c.SdtError;
                        sumStandardizedError += (c.SdtError / c.Error);
                        sumStandardizedError2 += ( c.SdtError / c.Error) * (c.SdtError / c.Error);
                        sumSquaredError += (c.SdtError * c.SdtError);
                        points++;
                    }


                }
            }
            
            if (points > 0)
            {
                metrics[0] = Math.Sqrt(sumSquaredError / (points ));
                metrics[1] = sumError / (points);
                metrics[2] = Math.Sqrt(varErrSum / (points ));
                metrics[3] = sumStandardizedError / (points);
                metrics[4] = Math.Sqrt(sumStandardizedError2/(points));
            }
            else
                return null;

            return metrics;
        }


        public DataSourceInterpolators GetDataSource()
        {
            return this;
        }

        public void SetKrigingModel(IKrigingModel model)
        {
            this.KrigingModel = model;
        }
    }
}
