/*
 * Computes a normalized error between two animations given as per-frame meshes. For each frame it
 * sums squared distances between matching points of AnimationA and AnimationB, and divides by the
 * spread of AnimationA's points around that frame's centroid. It reports the square root of that
 * ratio as a percentage. Execute keeps the last Scalar and sends it again when the inputs are
 * unchanged and no recompute is pending.
 */
using System;
using System.Drawing.Drawing2D;
using Zcu.Mve.Core;
using Zcu.Mve.Visualization;
using Zcu.Mve.Numerics;
using Zcu.Mve.Strings;

namespace Experiments
{
    /// <summary>
    /// Compares two animations and computes the normalized KG error between them
    /// </summary>
    class AnimationComparerKG : Module
    {
        /// <summary>
        /// Last computed result, sent again unchanged when Execute skips recomputation.
        /// </summary>
        Scalar resultMSE;
        /// <summary>
        /// Starts true so the first Execute always computes; Execute clears it and nothing in this
        /// class sets it again.
        /// </summary>
        protected bool paramsChanged = true;        

        #region constructors

        /// <summary>
        /// initializes portes
        /// </summary>
        public AnimationComparerKG()
        {
            AddInPort("AnimationA", typeof(UniformDataArray));
            AddInPort("AnimationB", typeof(UniformDataArray));

            AddOutPort("OverallMSE", typeof(Scalar));
        }

        #endregion

        #region methods

        /// <summary>
        /// computes the error between the two animations
        /// </summary>
        public override void Execute()
        {
            if (IsAllDataSame() && !paramsChanged)
            {
                SetOutput("OverallMSE", resultMSE, true);
                return;
            }
            UniformDataArray animationA = (UniformDataArray) GetInput("AnimationA");
            UniformDataArray animationB = (UniformDataArray)GetInput("AnimationB");
            // Point and frame counts come from AnimationA only; AnimationB is indexed with them,
            // so it needs at least as many frames, and points per frame.
            int pointCount = ((UnstrGrid)animationA[0]).Points.Count;
            int frameCount = animationA.Count;
            double[,] meanFrame = new double[frameCount, 3]; //coordinates [frame, xyz]
            // First pass sums AnimationA's coordinates per frame; the loop after it divides by
            // pointCount to give each frame's centroid.
            for (int p = 0; p < pointCount; p++)
            {
                for (int f = 0; f < frameCount; f++)
                {
                    TriangleMesh frame = (TriangleMesh)animationA[f];
                    Point3D curPoint = (Point3D)frame.Points[p];
                    meanFrame[f, 0] += curPoint.X;
                    meanFrame[f, 1] += curPoint.Y;
                    meanFrame[f, 2] += curPoint.Z;
                }
            }
            for (int f = 0; f < frameCount; f++)
            {
                meanFrame[f, 0] /= pointCount;
                meanFrame[f, 1] /= pointCount;
                meanFrame[f, 2] /= pointCount;
            }
            double MSE = 0;
            double meansum = 0;
            for (int f = 0; f < frameCount; f++)
            {
                UnstrGrid frame1 = (UnstrGrid)animationA[f];
                UnstrGrid frame2 = (UnstrGrid)animationB[f];
                UniformDataArray points1 = frame1.Points;
                UniformDataArray points2 = frame2.Points;
                for (int p = 0; p < pointCount; p++)
                {
                    Point3D refPoint = (Point3D)points1[p];
                    Point3D queryPoint = (Point3D)points2[p];
                    // Infinite coordinates are only reported; they still enter the sums below.
                    if (double.IsInfinity(queryPoint.X) || double.IsInfinity(queryPoint.Y) || double.IsInfinity(queryPoint.Z))
                        WriteDebug("Found infinity");
                    MSE += (refPoint.X - queryPoint.X) * (refPoint.X - queryPoint.X);
                    MSE += (refPoint.Y - queryPoint.Y) * (refPoint.Y - queryPoint.Y);
                    MSE += (refPoint.Z - queryPoint.Z) * (refPoint.Z - queryPoint.Z);
                    // meansum accumulates squared distances of AnimationA points from their frame
                    // centroid and serves as the normalizer for MSE.
                    meansum += (refPoint.X - meanFrame[f, 0]) * (refPoint.X - meanFrame[f, 0]);
                    meansum += (refPoint.Y - meanFrame[f, 1]) * (refPoint.Y - meanFrame[f, 1]);
                    meansum += (refPoint.Z - meanFrame[f, 2]) * (refPoint.Z - meanFrame[f, 2]);
                }
            }
            // When every reference point sits on its frame centroid the normalizer is zero;
            // replacing it with 1 leaves the raw root error times 100.
            if (meansum == 0)
                meansum = 1;
            // Example: one frame with A points (0,0,0),(2,0,0) gives centroid (1,0,0) and meansum
            // 2; if B is (0,0,0),(2,1,0) then MSE is 1 and the output is 1/sqrt(2)*100, about
            // 70.7.
            resultMSE = new Scalar(Math.Sqrt(MSE) / Math.Sqrt(meansum) * 100);
            SetOutput("OverallMSE", resultMSE, false);
            WriteLog("KG Error", resultMSE.Value);
            paramsChanged =false;
        }

        #endregion

    }
}
