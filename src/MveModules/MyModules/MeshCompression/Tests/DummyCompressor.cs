/*
 * Quantizes every point of every animation frame to a grid of step QuantizationConstant and
 * outputs the quantized frames with the first frame's triangles. All quantized integers are also
 * Huffman-coded into memory, and the resulting size is logged as bits per frame per vertex. The
 * result is cached and returned unchanged when inputs and settings have not changed.
 */
using System;
using System.Collections.Generic;
using Zcu.Mve.Core;
using Zcu.Mve.Visualization;
using System.IO;

namespace Experiments
{
    class DummyCompressor: Module
    {
                 /// <summary>
                 /// Holds the last output so Execute can resend it without recomputing.
                 /// </summary>
                 private UniformDataArray result = null;

        public DummyCompressor()
        {
            AddInPort("Input animation", typeof(UniformDataArray));
            AddOutPort("Output animation", typeof(UniformDataArray));

        }
        /// <summary>
        /// Sets the grid step in the input coordinate units; the default of 0.01 turns X 1.234 into
        /// 123, which is rebuilt as 1.23.
        /// </summary>
        private double quantizationConstant = 0.01;
        public double QuantizationConstant { get { return quantizationConstant; } set { quantizationConstant = value; } }

        public override void Execute()
        {
            if (IsAllDataSame() && IsAllUserSettingsSame()) { SetOutput("Output animation", result, true); return; }

            UniformDataArray anim = (UniformDataArray)GetInput("Input animation");

            int frames = anim.Count;
            UnstrGrid fr = (UnstrGrid)anim[0];
            // The same triangle array from the first frame is added to every output frame.
            UniformDataArray tris = fr.GetCells(typeof(Triangle))[0];
            int verticesCount = fr.Points.Count;


            result = new UniformDataArray(typeof(UnstrGrid), frames);

            // Collects X, Y, Z of each point in frame, then point, order for the size estimate.
            List<int> values = new List<int>();

            for (int frame = 0; frame < frames; frame++)
            {
                UnstrGrid ug = new UnstrGrid();
                UnstrGrid inputFrame = (UnstrGrid)anim[frame];
                ug.AddCells("triangles", tris);

                UniformDataArray points = new UniformDataArray(typeof(Point3D), verticesCount);

                for (int p = 0; p < verticesCount; p++)
                {
                    Point3D point = (Point3D)inputFrame.Points[p];
                    int X=(int)Math.Round(point.X / quantizationConstant);
                    values.Add(X);
                    int Y=(int)Math.Round(point.Y / quantizationConstant);
                    values.Add(Y);
                    int Z=(int)Math.Round(point.Z / quantizationConstant);
                    values.Add(Z);

                    Point3D newPoint = new Point3D(X * quantizationConstant, Y * quantizationConstant, Z * quantizationConstant);
                    points[p] = newPoint;
                }
                ug.Points = points;
                result[frame] = ug;
            }
            // Encoding into memory serves only to measure the size; the coded bytes are not
            // output.
            MemoryStream f = new MemoryStream();
            HuffmanCoder.encode(values.ToArray(), f, 1, false);
            int byteCount=(int)f.Position;
            // Gives bits per frame per vertex: 3000 bytes for 10 frames of 100 vertices is
            // 24000/1000 = 24.
            double bpfv=byteCount*8.0/(frames*verticesCount);
            
            base.WriteLog("bpfv",bpfv);
            SetOutput("Output animation", result, false);
            }

    }
}
