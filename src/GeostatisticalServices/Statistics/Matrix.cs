using System;

namespace GeostatisticalServices.Statistics
{
    /// <summary>
    /// Square matrix: inverse and determinant by Gauss-Jordan elimination with partial pivoting.
    /// </summary>
    public class Matrix
    {
        private const double Epsilon = 1e-12; //Pivot below which the matrix is singular
        private double[,] values;

        private Matrix(double[,] values)
        {
            this.values = values;
        }

        /// <summary>
        /// Cloned, so later changes to the caller's array do not reach the matrix. Only the first
        /// dimension is read as the size, so the array must be square.
        /// </summary>
        public static Matrix FromDoubleArray(double[,] values)
        {
            return new Matrix((double[,])values.Clone());
        }

        public static double[,] ToDoubleArray(Matrix matrix)
        {
            return (double[,])matrix.values.Clone();
        }

        /// <summary>
        /// Inverse matrix; throws when the matrix is singular.
        /// </summary>
        public Matrix Invert()
        {
            double[,] inverse;
            if (Eliminate(out inverse) == 0)
                throw new InvalidOperationException("Matrix is singular");
            return new Matrix(inverse);
        }

        public double Det()
        {
            double[,] inverse;
            // A singular matrix gives 0 here, not an exception.
            return Eliminate(out inverse);
        }

        /// <summary>
        /// Reduces a copy of the matrix to the identity, doing the same on an identity matrix
        /// that so becomes the inverse. Returns the determinant, 0 when a pivot vanishes.
        /// </summary>
        private double Eliminate(out double[,] inverse)
        {
            int n = values.GetLength(0);
            // A copy keeps values unchanged, so Det and Invert can be called repeatedly and in any
            // order.
            double[,] a = (double[,])values.Clone();
            inverse = new double[n, n];
            for (int i = 0; i < n; i++) inverse[i, i] = 1;
            double det = 1;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < n; row++)
                {
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col])) pivot = row;
                }
                // This return leaves inverse half reduced; Invert throws before using it.
                if (Math.Abs(a[pivot, col]) < Epsilon) return 0;
                if (pivot != col)
                {
                    SwapRows(a, pivot, col);
                    SwapRows(inverse, pivot, col);
                    det = -det;
                }
                double p = a[col, col];
                // The determinant is the product of the pivots, its sign flipped once per swap.
                // For [[0, 2], [3, 4]] the rows swap once, then pivots 3 and 2 give -6.
                det *= p;
                for (int j = 0; j < n; j++)
                {
                    a[col, j] /= p;
                    inverse[col, j] /= p;
                }
                // Rows above the pivot are cleared too, so a ends as the identity rather than
                // triangular.
                for (int row = 0; row < n; row++)
                {
                    double f = a[row, col];
                    if (row == col || f == 0) continue;
                    for (int j = 0; j < n; j++)
                    {
                        a[row, j] -= f * a[col, j];
                        inverse[row, j] -= f * inverse[col, j];
                    }
                }
            }
            return det;
        }

        private static void SwapRows(double[,] m, int r1, int r2)
        {
            for (int j = 0; j < m.GetLength(1); j++)
            {
                double t = m[r1, j];
                m[r1, j] = m[r2, j];
                m[r2, j] = t;
            }
        }
    }
}
