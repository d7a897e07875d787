// Plays MVE's part: creates the modules, links their ports and runs them; then runs the coders
// on the quantized coordinates of the animation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Experiments;
using Zcu.Mve.Core;
using Zcu.Mve.Numerics;
using Zcu.Mve.Visualization;

static class Program
{
    static int Main(string[] args)
    {
        // Both the input and output paths are required; a missing one prints the usage line and
        // exits with code 2.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Example.exe input.wrl output.wrl [quantization constant]");
            return 2;
        }
        AnimationVRMLLoader loader = new AnimationVRMLLoader { FileName = args[0] };
        DummyCompressor compressor = new DummyCompressor();
        if (args.Length > 2)
            compressor.QuantizationConstant = double.Parse(args[2], Globals.nfi);
        AnimationVRMLSaver saver = new AnimationVRMLSaver { FileName = args[1] };
        AnimationComparerKG comparer = new AnimationComparerKG();
        // The loader's animation feeds both the compressor and the comparer, so the comparer
        // receives the original as A and the compressed result as B.
        Module.Connect(loader, "Animation", compressor, "Input animation");
        Module.Connect(compressor, "Output animation", saver, "Animation");
        Module.Connect(loader, "Animation", comparer, "AnimationA");
        Module.Connect(compressor, "Output animation", comparer, "AnimationB");
        try
        {
            // Modules run upstream first, so each one runs after the modules that feed its input
            // ports.
            foreach (Module module in new Module[] { loader, compressor, saver, comparer })
                module.Run();
        }
        catch (IOException e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
        Console.WriteLine("Frames: " + ((Integer)loader.GetOutPort("FrameCount").Data).Value);

        List<int> values = new List<int>();
        // Every X, Y and Z of every frame is divided by the quantization constant and rounded; for
        // example, with constant 0.01, X = 0.237 gives 23.7, which rounds to 24.
        foreach (UnstrGrid frame in (UniformDataArray)loader.GetOutPort("Animation").Data)
            foreach (Point3D point in frame.Points)
                values.AddRange(new[] { point.X, point.Y, point.Z }.Select(v => (int)Math.Round(v / compressor.QuantizationConstant)));
        int[] data = values.ToArray();
        Code(data, (d, s) => HuffmanCoder.encode(d, s, 3, false), HuffmanCoder.decode);
        Code(data, (d, s) => DeltaHuffmannCoder.encode(d, s, 3), DeltaHuffmannCoder.decode);
        // This coder gets a copy, so the round-trip comparison in Code still uses the original
        // values.
        Code(data, (d, s) => DeltaHuffmannCoderDirect.encode((int[])d.Clone(), s, 3), DeltaHuffmannCoderDirect.decode);
        Code(data, (d, s) => DeflateCoder.encode(d, s, 3), DeflateCoder.decode);
        Code(data, (d, s) => ZipCoder.encode(d, s, 3), ZipCoder.decode);
        Code(data, (d, s) => DirectCoder.encode(d, s, 3), DirectCoder.decode);
        return 0;
    }

    static void Code(int[] data, Action<int[], Stream> encode, Func<Stream, int[]> decode)
    {
        // Encodes into memory and records the size, then rewinds so decode reads from the start;
        // prints the coder's type name, byte count and whether decoding reproduced the input.
        MemoryStream stream = new MemoryStream();
        encode(data, stream);
        long size = stream.Length;
        stream.Position = 0;
        Console.WriteLine(decode.Method.DeclaringType.Name + ": " + size + " bytes, decoded equal: " + decode(stream).SequenceEqual(data));
    }
}
