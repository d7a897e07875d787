/*
 * Writes a mesh animation, given as an array of unstructured-grid frames that share one triangle
 * list, to a VRML 2.0 text file. Execute first scans every frame for a common bounding box. It
 * then writes a Viewpoint and an IndexedFaceSet built from the first frame's points and triangles,
 * followed by CoordinateInterpolator key values for every frame, with optional normals and a
 * NormalInterpolator. A looping TimeSensor drives the interpolators through ROUTE statements. With
 * Optimize on, coordinates and normals are written as integers instead of full-precision doubles.
 */
using System;
using System.IO;

using Zcu.Mve.Core;
using Zcu.Mve.Visualization;
using Zcu.Mve.Strings;

namespace Experiments
{
    [PortInfo("FileName", "Name of the file to be saved. Should include the .wrl extension. When not connected, then the filename is controlled by the FileName property.")]
    [ModuleInfo("Pat Example", "Saves an animation into a VRML 2.0", IconName = "vrml.ico")]
    [PortInfo("Animation", "Animation to be saved.")]
    class AnimationVRMLSaver : Module
    {
        /// <summary>
        /// Execute overwrites this value with the FileName port's string whenever that port is
        /// linked, so after such a run the property shows the port's value.
        /// </summary>
        [System.ComponentModel.Editor(typeof(FileNameEditorVRML), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Description("Name of the file to be saved. Should include the .wrl extension. Only used when the FileName port is not connected.")]
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        string fileName = "animation.wrl";

        bool paramsChanged = true;

        bool saveNormals = false;

        /// <summary>
        /// Written verbatim into the IndexedFaceSet creaseAngle field, which VRML reads in radians.
        /// </summary>
        double creaseAngle = 1.5;

        bool optimize = true;

        /// <summary>
        /// Sets the power of ten for the integer grid used when Optimize is on. For example, 4
        /// gives a scale of 10000, so the longest bounding-box side maps to 0..10000.
        /// </summary>
        int digitCount = 4;


        /// <summary>
        /// Execute checks the FileName port's link before reading it, so that port can stay
        /// unconnected.
        /// </summary>
        public AnimationVRMLSaver()
        {
            AddInPort("Animation", typeof(UniformDataArray));
            AddInPort("FileName", typeof(MveString), false);
        }


        /// <summary>
        /// When true, Execute reads the first Normal3D point attribute of every frame and indexes
        /// it with the first frame's point count.
        /// </summary>
        [System.ComponentModel.Description("Determines whether or not to save normals with the animation. When true, then there should be a Normal3D type point attribute assigned to every frame, containing the vertex normals.")]
        public bool SaveNormals
        {
            get { return saveNormals; }
            set { saveNormals = value; }
        }


        public double CreaseAngle
        {
            get { return creaseAngle; }
            set { creaseAngle = value; }
        }


        public bool Optimize
        {
            get { return optimize; }
            set { optimize = value; }
        }


        public int DigitCount
        {
            get { return digitCount; }
            set { digitCount=value; }
        }


        public override void Execute()
        {
            // "r" is the round-trip format, so non-optimized coordinates and normals keep full
            // double precision.
            string f="r";
            if (GetInPort("FileName").Link != null)
            {
                fileName = ((MveString)this.GetInput("FileName")).Value;
            }

            UniformDataArray a = (UniformDataArray)this.GetInput("Animation");

            UniformDataArray points;
            // Min starts at double.MaxValue and max at its negation, so the first point replaces
            // both.
            double max = double.MaxValue;
            double Dist = 1;
            double minX = max, minY = max, minZ = max;
            double maxX = -max, maxY = -max, maxZ = -max;
            double scale = Math.Pow(10, digitCount);
            // The box spans every frame, not just the first, so one quantization grid fits every
            // key of the interpolator.
            for (int f1 = 0; f1 < a.Count; f1++)
            {
                Point3D point1;
                UnstrGrid frame = (UnstrGrid)a[f1];
                points = frame.Points;
                for (int p = 0; p < points.Count; p++)
                {
                    point1 = (Point3D)points[p];
                    if (point1.X > maxX) maxX = point1.X;
                    if (point1.Y > maxY) maxY = point1.Y;
                    if (point1.Z > maxZ) maxZ = point1.Z;

                    if (point1.X < minX) minX = point1.X;
                    if (point1.Y < minY) minY = point1.Y;
                    if (point1.Z < minZ) minZ = point1.Z;
                }
            }

            // Dist is the longest side of the box. With sides 2, 1 and 0.5 it is 2, and dividing
            // every axis by this same Dist keeps the proportions.
            Dist = maxX - minX;
            if ((maxY - minY) > Dist) Dist = maxY - minY;
            if ((maxZ - minZ) > Dist) Dist = maxZ - minZ;

            StreamWriter fs = new StreamWriter(fileName, false);
            fs.WriteLine("#VRML V2.0 utf8\r\n# Produced by Pat Example, pat@mail.example");
            double Vppx, Vppy, Vppz;
            // In optimized units, for sides 2, 1 and 1 with Dist 2 and scale 10000, the position
            // is (5000, 2500, 12500): the box centre moved back by one scale along +Z.
            if (optimize)
            {
                Vppx = ((maxX - minX) / 2) / Dist * scale;
                Vppy = ((maxY - minY) / 2) / Dist * scale;
                Vppz = ((maxZ - minZ) / 2) / Dist * scale + scale;
            }
            else
            {
                // Centres the view on the box, lowers it by a tenth of Dist and moves it back by
                // Dist along +Z.
                Vppx = (minX + maxX) / 2;
                Vppy = (minY + maxY) / 2- Dist*0.1;
                Vppz = (minZ + maxZ) / 2 + Dist;
            }

            fs.WriteLine("Viewpoint {\r\n\tfieldOfView 0.39\r\n\tposition " + Vppx.ToString("0.00", Globals.nfi) + " " + Vppy.ToString("0.00", Globals.nfi) + " " + Vppz.ToString("0.00", Globals.nfi) + "\r\n\torientation 1 0 0 -0.2\r\n\tjump TRUE\r\n\tdescription \"v1\"\r\n}"); 

            // The Coordinate node is named co so the final ROUTE can feed interpolated points into
            // co.point.
            fs.WriteLine("\r\nGroup {\r\n\tchildren [\r\n\t\tShape {\r\n\t\t\tappearance Appearance {\r\n\t\t\t\tmaterial Material {\r\n\t\t\t\t\tdiffuseColor 1.0 0.83 0.0\r\n\t\t\t\t\tambientIntensity 0.3333\r\n\t\t\t\t\tspecularColor 0.8 0.8 0.8\r\n\t\t\t\t\tshininess 0.5\r\n\t\t\t\t\ttransparency 0\r\n\t\t\t\t}\r\n\t\t\t}\r\n\t\t\tgeometry IndexedFaceSet {\r\n\t\t\t\tsolid FALSE\r\n                creaseAngle "+creaseAngle.ToString(Globals.nfi)+"\r\n\t\t\t\tcoord DEF co Coordinate {\r\n\t\t\t\t\tpoint [");


            // The first frame supplies the initial points, the triangles and the initial normals;
            // later frames only need points in the same order.
            UnstrGrid firstFrame = (UnstrGrid)a[0];
            points = firstFrame.Points;


            // This count is fixed from the first frame, and the per-frame loops index every frame
            // by it.
            int pointsCount =  points.Count ;

            for (int points_i = 0; points_i < pointsCount; points_i++)
            {
                Point3D point = (Point3D)points[points_i];


                if (optimize)
                {
                    int xx,yy,zz;
                    // Each coordinate is truncated to an integer after scaling: with minX 0, Dist
                    // 2 and scale 10000, X 0.5 becomes 2500.
                    xx = (int)(((point.X - minX) / Dist * scale));
                    yy = (int)(((point.Y - minY) / Dist * scale));
                    zz = (int)(((point.Z - minZ) / Dist * scale));

                    fs.WriteLine(xx + " " + yy + " " + zz + ",");
                }
                else 
                                            fs.WriteLine(point.X.ToString(f, Globals.nfi) + " " + point.Y.ToString(f, Globals.nfi) + " " + point.Z.ToString(f, Globals.nfi) + ",");
            }
            fs.WriteLine("]\r\n}\r\ncoordIndex [");
            // Only the first triangle cell array is used. Each triangle is written as three vertex
            // indices plus -1, which ends a face.
            UniformDataArray triangles = firstFrame.GetCells(typeof(Triangle))[0];

            foreach (Triangle t in triangles)
                fs.WriteLine(t.V1 + "," + t.V2 + "," + t.V3 + ",-1,");


            UniformDataArray normals = null;
            if (saveNormals)
            {
                normals = firstFrame.GetPointAttrs(typeof(Normal3D))[0];
            }

            fs.WriteLine("]\r\n\t\t\t\ttexCoordIndex [ \r\n\t\t\t\t]");

            if (saveNormals)
            {
                fs.WriteLine("normal DEF no Normal {\r\n\t\t\t\t\tvector [");


                foreach (Normal3D n in normals)
                {
                    if (optimize)
                    {
                        int xx, yy, zz;
                        // Normals are scaled by 50 and truncated toward zero, so 0.7071 becomes
                        // 35.
                        xx = (int)(n.Nx * 50 );
                        yy = (int)(n.Ny * 50 );
                        zz = (int)(n.Nz * 50 );

                        fs.WriteLine(xx + " " + yy + " " + zz + ",");
                    }
                    else fs.WriteLine(n.Nx.ToString(f, Globals.nfi) + " " + n.Ny.ToString(f, Globals.nfi) + " " + n.Nz.ToString(f, Globals.nfi) + ",");
                }
                fs.WriteLine("]\r\n\t\t\t\t}");
            }

            // Closes the shape and opens the CoordinateInterpolator ci that animates the shared
            // coordinates.
            fs.WriteLine(" \r\n\t\t\t}\r\n\t\t}\r\n\t\tDEF ci CoordinateInterpolator {\r\n\t\t\tkey [");

            // Keys are evenly spaced from 0 to 1. Five frames give 0, 0.25, 0.5, 0.75 and 1.0000.
            for (int f1 = 0; f1 < a.Count; f1++)
                fs.WriteLine(((double)f1 / (a.Count - 1)).ToString("0.0000", Globals.nfi));
            fs.WriteLine("]\r\n\t\t\tkeyValue [");

                // keyValue holds pointsCount points per key, frame after frame, which is the
                // layout a CoordinateInterpolator reads.
                for (int f1 = 0; f1 < a.Count; f1++)
                {
                    UnstrGrid frame = (UnstrGrid)a[f1];
                    points = frame.Points;
                    for (int points_i = 0; points_i < pointsCount; points_i++)
                {
                        Point3D point = (Point3D)points[points_i];
                        if (optimize)
                        {
                            int xx, yy, zz;
                            // Uses the same quantization as the base coordinates, so the first key
                            // matches the initial mesh.
                            xx = (int)(((point.X-minX)  / Dist * scale));
                            yy = (int)(((point.Y - minY) / Dist * scale));
                            zz = (int)(((point.Z -minZ) / Dist * scale));

                            fs.WriteLine(xx + " " + yy + " " + zz + ",");
                        }
                        else fs.WriteLine(point.X.ToString(f, Globals.nfi) + " " + point.Y.ToString(f, Globals.nfi) + " " + point.Z.ToString(f, Globals.nfi) + ",");
                }
            }
                fs.Write("]\r\n\t\t}");


            if (saveNormals)
            {
                // Mirrors the CoordinateInterpolator with the same keys, driving the Normal node
                // named no.
                fs.WriteLine("DEF ni NormalInterpolator {\r\n\t\t\tkey [");

                for (int frame_i = 0; frame_i < a.Count; frame_i++)
                    fs.WriteLine(((double)frame_i / (a.Count - 1)).ToString("0.0000", Globals.nfi));
                fs.WriteLine("]\r\n\t\t\tkeyValue [");


                for (int f1 = 0; f1 < a.Count; f1++)
                {
                    UnstrGrid frame = (UnstrGrid)a[f1];
                    // Reads each frame's own normals; each frame needs at least pointsCount of
                    // them.
                    normals = frame.GetPointAttrs(typeof(Normal3D))[0];
                    for (int points_i = 0; points_i < pointsCount; points_i++)
                    {
                        Normal3D n = (Normal3D)normals[points_i];
                        if (optimize)
                        {
                            int xx, yy, zz;
                            xx = (int)(n.Nx *50);
                            yy = (int)(n.Ny * 50);
                            zz = (int)(n.Nz * 50);

                            fs.WriteLine(xx + " " + yy + " " + zz + ",");
                        }
                        else fs.WriteLine(n.Nx.ToString(f, Globals.nfi) + " " + n.Ny.ToString(f, Globals.nfi) + " " + n.Nz.ToString(f, Globals.nfi) + ",");
                    }
                }
                fs.Write("]\r\n\t\t}");
            }
            fs.WriteLine("DEF ts TimeSensor {\r\n\t\t\tcycleInterval ");
            // The cycle length assumes 25 frames per second, so 50 frames give a 2-second loop.
            fs.WriteLine((a.Count / 25.0).ToString(Globals.nfi));
            // Routes the timer fraction into ci and ci's output into the coordinates, which
            // animates the mesh.
            fs.WriteLine("loop TRUE\r\n\t\t}\r\n\t]\r\n}\r\nROUTE ts.fraction_changed TO ci.set_fraction\r\nROUTE ci.value_changed TO co.point");
            if (saveNormals)
            {
                fs.WriteLine( "ROUTE ts.fraction_changed TO ni.set_fraction\r\nROUTE ni.value_changed TO no.vector");
            }
            // Closing flushes the buffered text to the file.
            fs.Close();
        }
    }
}
