using System;

namespace GaldeMex
{
    public class MarchingSquare
    {
        private double[] h = new double[5];
        private int[] sh = new int[5];
        private double[] xh = new double[5];
        private double[] yh = new double[5];

        /// <summary>
        /// Compute marching squares for arbitrary contour values.
        /// </summary>
        /// <param name="data">2D array of scalar values</param>
        /// <param name="x">array of x coordinate values</param>
        /// <param name="y">array of y coordinate values</param>
        /// <param name="z">conntour values</param>
        /// <param name="inOverlay">Overlay where contour are drawn</param>
        public void contour(double[,] data, double[] x, double[] y, double[] z, IsoOverlay inOverlay)
        {
            int ii, jj, k, ff;
            int index;

            double t1, t2;
            double x1 = 0, y1 = 0, x2 = 0, y2 = 0;

            int nx = x.Length - 1;
            int ny = y.Length - 1;

            int[] iUseCell = new int[] { 0, 1, 1, 0 };
            int[] jUseCell = new int[] { 0, 0, 1, 1 };

            // case table indexed by the signs of the three triangle vertices
            int[][,] faceMappingTable = new int[3][,] { new int[3, 3]
            {
                { 0,0,8 },
                { 0,2,5 },
                { 7,6,9 }
            },
            new int[3, 3]
            {
                { 0,3,4 },
                { 1,3,1 },
                { 4,3,0 }
            },
            new int[3, 3]
            {
                { 9,6,7 },
                { 5,2,0 },
                { 8,0,0 }
            }};


            int numContours = z.Length;

            for (jj = ny - 1; jj >= 0; --jj)
            {
                for (ii = 0; ii < nx; ++ii)
                {
                    /* the 4 points in data */
                    double t21 = Math.Min(data[jj, ii], data[jj, ii + 1]);
                    double t22 = Math.Min(data[jj + 1, ii], data[jj + 1, ii + 1]);
                    t1 = Math.Min(t21, t22);

                    double t23 = Math.Max(data[jj, ii], data[jj, ii + 1]);
                    t22 = Math.Max(data[jj + 1, ii], data[jj + 1, ii + 1]);
                    t2 = Math.Max(t23, t22);

                    // 1. If all four cell corners are below the lowest contour there can't
                    //    be a contour in this cell
                    // 2. Same if all four cell corners are above the highest contour
                    if (t2 == 1e10) // is null value
                        continue;
                    if (t2 < z[0])
                        continue;
                    if (t1 > z[numContours - 1])
                        continue;

                    for (ff = 0; ff < numContours; ff++) // Loop over level curves
                    {
                        if (z[ff] < t1)
                            continue;
                        if (z[ff] > t2)
                            continue;

                        // Generate points coordinates for a center of each quad
                        for (k = 4; k >= 0; --k)
                        {
                            if (k > 0)
                            {
                                h[k] = data[jj + jUseCell[k - 1], ii + iUseCell[k - 1]] - z[ff];
                                xh[k] = x[ii + iUseCell[k - 1]];
                                yh[k] = y[jj + jUseCell[k - 1]];
                            }
                            else
                            {
                                h[0] = 0.25 * (h[1] + h[2] + h[3] + h[4]);
                                xh[0] = (x[ii] + x[ii + 1]) * 0.5;
                                yh[0] = (y[jj] + y[jj + 1]) * 0.5;
                            }

                            if (h[k] > 0.0)
                                sh[k] = (1);
                            else if (h[k] < 0.0)
                                sh[k] = (-1);
                            else
                                sh[k] = (0);
                        } // End >> Generating each quad point coordinates

                        // Loop over each triangle of the center-quad - 4 triangles
                        for (index = 1; index <= 4; ++index)
                        {

                            //Build the case table
                            int i1 = index;
                            var i2 = 0; // P2 is always centerpoint, so it = 0
                            var i3 = index + 1;
                            if (index == 4) // at the end of the quad, wrap around to the first corner
                                i3 = 1;

                            var i123 = faceMappingTable[sh[i1] + 1][sh[i2] + 1, sh[i3] + 1];

                            if (i123 == 0) continue;

                            if (i123 == 1) { x1 = xh[i1]; y1 = yh[i1]; x2 = xh[i2]; y2 = yh[i2]; }
                            else if (i123 == 2) { x1 = xh[i2]; y1 = yh[i2]; x2 = xh[i3]; y2 = yh[i3]; }
                            else if (i123 == 3) { x1 = xh[i3]; y1 = yh[i3]; x2 = xh[i1]; y2 = yh[i1]; }
                            else if (i123 == 4) { x1 = xh[i1]; y1 = yh[i1]; x2 = xsect(i2, i3); y2 = ysect(i2, i3); }
                            else if (i123 == 5) { x1 = xh[i2]; y1 = yh[i2]; x2 = xsect(i3, i1); y2 = ysect(i3, i1); }
                            else if (i123 == 6) { x1 = xh[i3]; y1 = yh[i3]; x2 = xsect(i1, i2); y2 = ysect(i1, i2); }
                            else if (i123 == 7) { x1 = xsect(i1, i2); y1 = ysect(i1, i2); x2 = xsect(i2, i3); y2 = ysect(i2, i3); }
                            else if (i123 == 8) { x1 = xsect(i2, i3); y1 = ysect(i2, i3); x2 = xsect(i3, i1); y2 = ysect(i3, i1); }
                            else if (i123 == 9) { x1 = xsect(i3, i1); y1 = ysect(i3, i1); x2 = xsect(i1, i2); y2 = ysect(i1, i2); }
                            inOverlay.DrawSegment(x1, y1, x2, y2, z[ff]);
                        }
                    }
                }
            }
        }
        // Compute intersection point of crossing volume
        private double xsect(int p1, int p2)
        {
            return (h[p2] * xh[p1] - h[p1] * xh[p2]) / (h[p2] - h[p1]);
        }

        // Compute intersection point of crossing volume
        private double ysect(int p1, int p2)
        {
            return (h[p2] * yh[p1] - h[p1] * yh[p2]) / (h[p2] - h[p1]);
        }
    }
}
