/*
 * Reads a VRML 2.0 text file line by line and builds an animation as an array of TriangleMesh
 * frames that all get the same triangle list. The scan counts vertices in "point [" blocks and
 * collects faces from "coordIndex [" blocks. After a CoordinateInterpolator line, it counts the
 * entries of the next "key [" block to size the frame array, then fills the frames from the
 * "keyValue [" block. The parsed frames and frame count are kept in fields and sent again without
 * rereading until the file name changes or Reload is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using Zcu.Mve.Core;
using Zcu.Mve.Visualization;
using Zcu.Mve.Strings;
using Zcu.Mve.Numerics;
using System.Drawing.Design;

namespace Experiments
{
    /// <summary>
    /// Loads an animation stored as a coordinate interpolator in a VRML 2.0 file
    /// </summary>
    [PortInfo("FileName", "Name of the file to be loaded. Should include the .wrl extension. When not connected, then the filename is controlled by the FileName property.")]
    [ModuleInfo("Pat Doe", "Loads an animation from a VRML 2.0",
       IconName = "vrml.ico")]
    [PortInfo("Animation", "The loaded animation.")]

    class AnimationVRMLLoader : Module
    {
        #region Fields

        /// <summary>
        /// Frames from the last parse; sent again when Execute does not reread the file.
        /// </summary>
        UniformDataArray result;
        string fileName = "animation.wrl";
        int frameCount = 0;
        /// <summary>
        /// Set by the FileName setter and cleared after a parse, so a new name triggers one reread.
        /// </summary>
        bool paramsChanged = true;
        bool reload = false;

        #endregion

        #region constructors

        /// <summary>
        /// initializes port descriptors
        /// </summary>
        public AnimationVRMLLoader()
        {
            AddInPort("FileName", typeof(MveString), false);
            AddOutPort("Animation", typeof(UniformDataArray));
            AddOutPort("FrameCount", typeof(Integer));
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the name of the file to load. Should include the '.wrl' extension.
        /// </summary>
        [Description("Name of the file to be loaded. Should include the .wrl extension. Only used when the FileName port is not connected.")]
        [Editor(typeof(FileNameEditorVRML), typeof(UITypeEditor))]
        public string FileName
        {
            get { return fileName; }
            set 
            {
                fileName = value; 
                paramsChanged = true;
            }
        }

        /// <summary>
        /// Reload the file - needed for very large datasets.
        /// </summary>
        public bool Reload
        {
            get { return reload; }
            // When true, every Execute rereads the file, not only after a name change.
            set { reload = value; }
        }

        #endregion

        #region methods
        /// <summary>
        /// Does the final work - loads the file
        /// </summary>
        public override void Execute()
        {
            // A connected FileName port overrides the property, but only when the port's data
            // changed; assigning through the setter marks the file for parsing.
            if (GetInPort("FileName").Link != null && !IsAllDataSame())
                FileName = ((MveString)GetInput("FileName")).Value;
            WriteLog("Dataset", fileName);
            if (paramsChanged || reload)
            {
                int pointCount = 0;
                int keyCount = 0;
                List<Triangle> triangles = new List<Triangle>();
                // Set by a CoordinateInterpolator line so that only the next key block is taken as
                // the frame list.
                bool waitingForKeys = false;
                StreamReader streamReader = new StreamReader(fileName);
                // Starts empty rather than null so the first pass runs; each pass ends by reading
                // the next line at the bottom of the loop.
                string line = "";
                while (line != null)
                {
                    //point to the first line of coords
                    if (line.Contains("point ["))
                    {
                        // Text after the opening bracket on the same line is examined; the line
                        // holding the closing bracket is never counted.
                        line = line.Substring(line.IndexOf("[") + 1);
                        while (line != null && !line.Contains("]"))
                        {
                            // A line counts as one vertex when it has more than two
                            // space-separated tokens; pointCount keeps growing across every point
                            // block in the file.
                            if (line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length > 2)
                            {
                                pointCount++;
                            }
                            line = streamReader.ReadLine();
                        }
                    }
                    //coordinate indexes
                    if (line.Contains("coordIndex ["))
                    {
                        line = line.Substring(line.IndexOf("[") + 1);
                        int vert = 0;
                        Triangle triangle = new Triangle();
                        while (line != null && !line.Contains("]"))
                        {
                            if (line.Trim() != "")
                            {
                                string[] numbers = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string number in numbers)
                                {
                                    string num = number.Trim();
                                    if (num == "")
                                        continue;
                                    // A negative index closes the current face: the triangle built
                                    // so far is stored and a new one started. Example: "0, 1, 2,
                                    // -1, 2, 3, 0, -1" yields triangles (0,1,2) and (2,3,0).
                                    int i = int.Parse(num);
                                    if (i < 0)
                                    {
                                        vert = 0;
                                        triangles.Add(triangle);
                                        triangle = new Triangle();
                                    }
                                    else
                                    {
                                        // Indices fill the triangle's slots in order; vert goes
                                        // back to zero only after a negative index.
                                        triangle[vert] = i;
                                        vert++;
                                    }
                                }
                            }
                            line = streamReader.ReadLine();
                        }
                    }
                    //finding coord interpolator
                    if (line.Contains("CoordinateInterpolator"))
                        waitingForKeys = true;
                    //count keys
                    if (line.Contains("key ["))
                    {
                        if (waitingForKeys)
                        {
                            waitingForKeys = false;
                            line = line.Substring(line.IndexOf("[") + 1);
                            while (line != null && !line.Contains("]"))
                            {
                                if (line.Trim() != "")
                                {
                                    // Each space-separated token counts as one key, so keyCount
                                    // becomes the number of frames; a trailing comma stays
                                    // attached to its number and does not change the count.
                                    string[] numbers = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (var num in numbers)
                                    {
                                        keyCount++;
                                    }
                                }
                                line = streamReader.ReadLine();
                            }
                            //now we finally know the number of frames; make the skeleton
                            result = new UniformDataArray(typeof(TriangleMesh), keyCount);
                            for (int i = 0; i < keyCount; i++)
                            {
                                TriangleMesh frame = new TriangleMesh();
                                frame.Points = new UniformDataArray(typeof(Point3D), pointCount);
                                result[i] = frame;
                            }
                            int loadedPointCount = 0;
                            int loadedFrameCount = 0;
                            // Lines between the key block and keyValue are skipped.
                            while ((line != null) && !line.Contains("keyValue ["))
                            {
                                line = streamReader.ReadLine();
                            }
                            if (line != null)
                            {
                                line = line.Substring(line.IndexOf("[") + 1);
                                while (line != null && !line.Contains("]"))
                                {
                                    if (line.Trim() != "")
                                    {
                                        // Values may be separated by spaces or commas; a line
                                        // yields one point from its first three numbers, and any
                                        // further values on that line are ignored.
                                        string[] pointReadData = line.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (pointReadData.Length > 2)
                                        {
                                            double X = double.Parse(pointReadData[0], Globals.nfi);
                                            double Y = double.Parse(pointReadData[1], Globals.nfi);
                                            double Z = double.Parse(pointReadData[2], Globals.nfi);
                                            Point3D point = new Point3D(X, Y, Z);
                                            TriangleMesh frame = (TriangleMesh)result[loadedFrameCount];
                                            frame.Points[loadedPointCount] = point;
                                            loadedPointCount++;
                                            // Points fill a frame in order and the next frame
                                            // starts after pointCount points. Example: with 4
                                            // vertices, the 5th point read becomes point 0 of
                                            // frame 1.
                                            if (loadedPointCount == pointCount)
                                            {
                                                loadedPointCount = 0;
                                                loadedFrameCount++;
                                            }
                                        }
                                    }
                                    line = streamReader.ReadLine();
                                }
                            }
                        }
                    }
                    // Moves past the line that ended a block, or past a line that matched nothing.
                    line = streamReader.ReadLine();
                }
                streamReader.Close();
                //connectivity
                UniformDataArray cellData = new UniformDataArray(typeof(Triangle), triangles.Count);
                for (int i = 0; i < triangles.Count; i++)
                {
                    cellData[i] = triangles[i];
                }
                foreach (TriangleMesh frame in result)
                {
                    // Each frame gets its own deep copy of the triangle list, so the frames do not
                    // share one cell array.
                    frame.AddCells("triangles", (UniformDataArray)cellData.DeepCopy());
                }
                frameCount = result.Count;
                SetOutput("Animation", result);
                SetOutput("FrameCount", new Integer(frameCount));
                paramsChanged = false;
            }
            else
            {
                // Nothing was reread: the previous frames and count are sent again.
                SetOutput("Animation", result, true);
                SetOutput("FrameCount", new Integer(frameCount), true);
            }
        }
        #endregion
    }
}
