/*
 * Drives the animation modules as the host does. A three-frame VRML animation is written to a
 * temporary file, loaded, and linked to the saver, comparer and compressor, whose outputs are
 * checked against values worked out from the frames. Run executes a module and then keeps its
 * public settings, so a second Run shows whether a module reuses its output when nothing changed.
 * Console output is captured by swapping the process-wide Console.Out, which is why parallel test
 * runs are turned off.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Experiments;
using Xunit;
using Zcu.Mve.Core;
using Zcu.Mve.Numerics;
using Zcu.Mve.Strings;
using Zcu.Mve.Visualization;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModuleTests
{
    // a square of 4 points in 2 triangles, moved along x in frame 1 and along z in frame 2
    static readonly double[][] Frames =
    {
        new double[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0 },
        new double[] { 1, 0, 0, 2, 0, 0, 2, 1, 0, 1, 1, 0 },
        new double[] { 0, 0, 0.5, 1, 0, 0.5, 1, 1, 0.5, 0, 1, 0.5 },
    };

    /// <summary>
    /// Feeds a fixed object into a link. The object must not be null, since its type is passed for
    /// the port, and each Run sets it anew as changed data.
    /// </summary>
    class Source : Module
    {
        object data;

        public Source(object data)
        {
            this.data = data;
            AddOutPort("Out", data.GetType());
        }

        public override void Execute()
        {
            SetOutput("Out", data);
        }
    }

    static string WriteVrml(double[][] frames)
    {
        // Formats point p of a frame as its three invariant-culture coordinates followed by a
        // comma; for example, point 1 of frame 1 gives "2 0 0,".
        Func<double[], int, string> point = (f, p) => string.Join(" ", f.Skip(3 * p).Take(3).Select(v => v.ToString(Globals.nfi))) + ",";
        StringBuilder text = new StringBuilder("#VRML V2.0 utf8\nShape { geometry IndexedFaceSet {\ncoord DEF co Coordinate { point [\n");
        for (int p = 0; p < 4; p++) text.AppendLine(point(frames[0], p));
        // The interpolator has three keys, so exactly three frames are expected, and its key
        // values list four points per frame in frame order.
        text.Append("] }\ncoordIndex [\n0, 1, 2, -1,\n0, 2, 3, -1,\n]\n} }\nDEF ci CoordinateInterpolator {\nkey [\n0\n0.5\n1\n]\nkeyValue [\n");
        foreach (double[] frame in frames)
            for (int p = 0; p < 4; p++) text.AppendLine(point(frame, p));
        text.Append("]\n}\n");
        string path = Path.GetTempFileName();
        File.WriteAllText(path, text.ToString());
        return path;
    }

    static AnimationVRMLLoader Load(string fileName)
    {
        AnimationVRMLLoader loader = new AnimationVRMLLoader { FileName = fileName };
        loader.Run();
        return loader;
    }

    static UniformDataArray Output(Module module, string port)
    {
        return (UniformDataArray)module.GetOutPort(port).Data;
    }

    static Point3D PointOf(UniformDataArray animation, int frame, int point)
    {
        return (Point3D)((UnstrGrid)animation[frame]).Points[point];
    }

    static string Console_(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // The console is restored even when the action throws, so later tests still write to the
        // real output.
        try { action(); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    static void AssertSameAnimation(UniformDataArray expected, UniformDataArray actual)
    {
        Assert.Equal(expected.Count, actual.Count);
        for (int f = 0; f < expected.Count; f++)
        {
            UnstrGrid a = (UnstrGrid)expected[f], b = (UnstrGrid)actual[f];
            Assert.Equal(a.Points.Cast<Point3D>(), b.Points.Cast<Point3D>());
            Assert.Equal(a.GetCells(typeof(Triangle))[0].Cast<Triangle>(), b.GetCells(typeof(Triangle))[0].Cast<Triangle>());
        }
    }

    [Fact]
    public void LoaderReadsFramesAndTrianglesFromTheLinkedFileName()
    {
        string path = WriteVrml(Frames);
        // The property names a file that does not exist, so the assertions show that the linked
        // file name is the one used.
        AnimationVRMLLoader loader = new AnimationVRMLLoader { FileName = "missing.wrl" };
        Source fileName = new Source(new MveString(path));
        Module.Connect(fileName, "Out", loader, "FileName");
        // The source must run first, or the loader's linked input would still hold no data.
        fileName.Run();
        string log = Console_(loader.Run);

        Assert.Contains("Dataset = " + path, log);
        Assert.Equal(3, ((Integer)loader.GetOutPort("FrameCount").Data).Value);
        UniformDataArray animation = Output(loader, "Animation");
        for (int f = 0; f < 3; f++)
        {
            TriangleMesh frame = (TriangleMesh)animation[f];
            for (int p = 0; p < 4; p++)
                Assert.Equal(new Point3D(Frames[f][3 * p], Frames[f][3 * p + 1], Frames[f][3 * p + 2]), frame.Points[p]);
            Triangle[] triangles = frame.GetCells(typeof(Triangle))[0].Cast<Triangle>().ToArray();
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, triangles.SelectMany(t => new[] { t.V1, t.V2, t.V3 }));
        }
    }

    [Fact]
    public void SaverWritesWhatTheLoaderReadsBack()
    {
        AnimationVRMLLoader loader = Load(WriteVrml(Frames));
        // Optimize is off, so the saved coordinates stay unscaled and can equal the loaded ones.
        AnimationVRMLSaver saver = new AnimationVRMLSaver { FileName = Path.GetTempFileName(), Optimize = false };
        Module.Connect(loader, "Animation", saver, "Animation");
        saver.Run();

        AssertSameAnimation(Output(loader, "Animation"), Output(Load(saver.FileName), "Animation"));
    }

    [Fact]
    public void SaverOptimizesCoordinatesAndSavesNormals()
    {
        AnimationVRMLLoader loader = Load(WriteVrml(Frames));
        UniformDataArray animation = Output(loader, "Animation");
        foreach (UnstrGrid frame in animation)
        {
            UniformDataArray normals = new UniformDataArray(typeof(Normal3D), 4);
            // Every point gets the normal (0, 0, 1), stored as a Normal3D point attribute of its
            // frame.
            for (int p = 0; p < 4; p++) normals[p] = new Normal3D(0, 0, 1);
            frame.AddPointAttrs("normals", normals);
        }
        AnimationVRMLSaver saver = new AnimationVRMLSaver { FileName = Path.GetTempFileName(), SaveNormals = true };
        Module.Connect(loader, "Animation", saver, "Animation");
        saver.Run();

        // the largest extent (x, from 0 to 2) is scaled to 10^4
        UniformDataArray saved = Output(Load(saver.FileName), "Animation");
        for (int f = 0; f < 3; f++)
            for (int p = 0; p < 4; p++)
            {
                Point3D a = PointOf(animation, f, p);
                // Across all frames x runs from 0 to 2, so the factor is 10^4 / 2 = 5000; point 2
                // of frame 1 at (2, 1, 0) is saved as (10000, 5000, 0).
                Assert.Equal(new Point3D(a.X * 5000, a.Y * 5000, a.Z * 5000), PointOf(saved, f, p));
            }
        Assert.Contains("NormalInterpolator", File.ReadAllText(saver.FileName));
    }

    [Fact]
    public void ComparerGivesTheKGErrorAndKeepsItWhileNothingChanges()
    {
        double[][] moved = Frames.Select(f => (double[])f.Clone()).ToArray();
        // Index 6 is the x of point 2 in frame 1, moved from 2 to 2.3, which is the only
        // difference between the two animations.
        moved[1][6] += 0.3;
        AnimationVRMLLoader a = Load(WriteVrml(Frames)), b = Load(WriteVrml(moved));
        AnimationComparerKG same = new AnimationComparerKG(), different = new AnimationComparerKG();
        Module.Connect(a, "Animation", same, "AnimationA");
        Module.Connect(a, "Animation", same, "AnimationB");
        Module.Connect(a, "Animation", different, "AnimationA");
        Module.Connect(b, "Animation", different, "AnimationB");
        same.Run();
        different.Run();

        Assert.Equal(0, ((Scalar)same.GetOutPort("OverallMSE").Data).Value);
        // each frame's points lie at squared distance 0.5 from its mean: 3 frames of 4 points sum to 6
        Scalar error = (Scalar)different.GetOutPort("OverallMSE").Data;
        // The squared differences sum to 0.09, giving 100 * 0.3 / sqrt(6), about 12.247, which is
        // compared to ten decimal places.
        Assert.Equal(100 * 0.3 / Math.Sqrt(6), error.Value, 10);

        // Both loaders run again with unchanged settings, and the comparer is then expected to
        // skip its work, writing nothing and keeping the very same Scalar object.
        a.Run();
        b.Run();
        Assert.Equal("", Console_(different.Run));
        Assert.Same(error, different.GetOutPort("OverallMSE").Data);
    }

    [Fact]
    public void CompressorQuantizesAndRecomputesWhenTheConstantChanges()
    {
        AnimationVRMLLoader loader = Load(WriteVrml(Frames));
        DummyCompressor compressor = new DummyCompressor { QuantizationConstant = 0.3 };
        Module.Connect(loader, "Animation", compressor, "Input animation");
        Action<double> assertQuantized = q =>
        {
            for (int f = 0; f < 3; f++)
                for (int p = 0; p < 4; p++)
                {
                    Point3D a = PointOf(Output(loader, "Animation"), f, p);
                    Point3D b = PointOf(Output(compressor, "Output animation"), f, p);
                    // Each coordinate is expected at the nearest multiple of q: with q = 0.3 a z
                    // of 0.5 becomes round(1.67) * 0.3 = 0.6, and with q = 0.4 it becomes
                    // round(1.25) * 0.4 = 0.4.
                    Assert.Equal(new[] { Math.Round(a.X / q) * q, Math.Round(a.Y / q) * q, Math.Round(a.Z / q) * q }, new[] { b.X, b.Y, b.Z });
                }
        };
        Assert.Contains("bpfv = ", Console_(compressor.Run));
        assertQuantized(0.3);
        UniformDataArray first = Output(compressor, "Output animation");

        // With the same input and the same constant, the compressor must keep its earlier output
        // object.
        loader.Run();
        compressor.Run();
        Assert.Same(first, Output(compressor, "Output animation"));

        // The new constant differs from the settings kept by the last Run, so a new output is
        // computed.
        compressor.QuantizationConstant = 0.4;
        loader.Run();
        compressor.Run();
        Assert.NotSame(first, Output(compressor, "Output animation"));
        assertQuantized(0.4);
    }

    [Fact]
    public void FileNameEditorLimitsTheDialogToVrmlFiles()
    {
        // The FileName property of both the loader and the saver must use this editor.
        foreach (Type module in new[] { typeof(AnimationVRMLLoader), typeof(AnimationVRMLSaver) })
            Assert.IsType<FileNameEditorVRML>(TypeDescriptor.GetProperties(module)["FileName"].GetEditor(typeof(UITypeEditor)));

        OpenFileDialog dialog = new OpenFileDialog();
        // InitializeDialog is non-public, so it is called through reflection on a fresh dialog.
        typeof(FileNameEditorVRML).GetMethod("InitializeDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(new FileNameEditorVRML(), new object[] { dialog });
        Assert.Equal("VRML files (*.wrl)|*.wrl|All files (*.*)|*.*", dialog.Filter);
    }
}
