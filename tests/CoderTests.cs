/*
 * Round-trips integer arrays through each coder. Every encoder writes into a memory stream, the
 * stream is rewound, and the matching decoder must give back the same values. The Huffman and
 * direct coders also get extra cases: a trailing odd value, one repeated value, wider ranges and
 * two blocks in one stream.
 */
using System;
using System.IO;
using System.Linq;
using Experiments;
using Xunit;

public class CoderTests
{
    // 3 interleaved contexts, each of its own range: values from -20 to 219
    static readonly int[] Data = Enumerable.Range(0, 300).Select(i => i % 3 * 80 + i * 31 % 80 - 20).ToArray();

    static void AssertRoundTrip(int[] data, Action<int[], Stream> encode, Func<Stream, int[]> decode)
    {
        MemoryStream stream = new MemoryStream();
        // The encoder gets a copy, so the comparison still sees the untouched input even if
        // encoding changes the array it is given.
        encode((int[])data.Clone(), stream);
        // Writing leaves the position at the end, so the decoder would read nothing without
        // rewinding.
        stream.Position = 0;
        Assert.Equal(data, decode(stream));
    }

    [Fact]
    public void HuffmanCoderRoundTripsContextsInEitherOrderAndASingleValue()
    {
        AssertRoundTrip(Data, (d, s) => HuffmanCoder.encode(d, s, 3, false), HuffmanCoder.decode);
        AssertRoundTrip(Data, (d, s) => HuffmanCoder.encode(d, s, 3, true), HuffmanCoder.decode);
        // a length that is no multiple of the context count, with a value of its own at the end
        int[] longer = Data.Concat(new[] { 1000 }).ToArray();
        AssertRoundTrip(longer, (d, s) => HuffmanCoder.encode(d, s, 3, false), HuffmanCoder.decode);
        AssertRoundTrip(longer, (d, s) => HuffmanCoder.encode(d, s, 3, true), HuffmanCoder.decode);
        // A single context that holds fifty copies of one value.
        AssertRoundTrip(Enumerable.Repeat(7, 50).ToArray(), (d, s) => HuffmanCoder.encode(d, s, 1, false), HuffmanCoder.decode);
    }

    [Fact]
    public void DeltaHuffmannCoderRoundTrips()
    {
        AssertRoundTrip(Data, (d, s) => DeltaHuffmannCoder.encode(d, s, 3), DeltaHuffmannCoder.decode);
    }

    [Fact]
    public void DeltaHuffmannCoderDirectRoundTrips()
    {
        AssertRoundTrip(Data, (d, s) => DeltaHuffmannCoderDirect.encode(d, s, 3), DeltaHuffmannCoderDirect.decode);
    }

    [Fact]
    public void DeflateCoderRoundTrips()
    {
        AssertRoundTrip(Data, (d, s) => DeflateCoder.encode(d, s, 3), DeflateCoder.decode);
    }

    [Fact]
    public void ZipCoderRoundTrips()
    {
        AssertRoundTrip(Data, (d, s) => ZipCoder.encode(d, s, 3), ZipCoder.decode);
    }

    [Fact]
    public void DirectCoderRoundTripsBytesAndWiderValues()
    {
        AssertRoundTrip(Data, (d, s) => DirectCoder.encode(d, s, 3), DirectCoder.decode);
        // Scaling widens the value range: times 5 gives -100 to 1095, and times 500 gives -10000
        // to 109500.
        AssertRoundTrip(Data.Select(v => v * 5).ToArray(), (d, s) => DirectCoder.encode(d, s, 3), DirectCoder.decode);
        AssertRoundTrip(Data.Select(v => v * 500).ToArray(), (d, s) => DirectCoder.encode(d, s, 3), DirectCoder.decode);

        // two blocks in one stream: each decodes alone
        MemoryStream stream = new MemoryStream();
        DirectCoder.encode(Data, stream, 3);
        DirectCoder.encode(Data, stream, 3);
        stream.Position = 0;
        // Each decode must stop at the end of its own block, so the second call starts reading at
        // the next block.
        Assert.Equal(Data, DirectCoder.decode(stream));
        Assert.Equal(Data, DirectCoder.decode(stream));
    }
}
