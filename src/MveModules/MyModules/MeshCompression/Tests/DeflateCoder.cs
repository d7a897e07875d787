/*
 * Stores an int array through a Deflate stream as a length and context-count header followed by
 * the values grouped by context. decode reverses the grouping to restore the original interleaved
 * order.
 */
using System.IO.Compression;
using System.IO;

namespace Experiments
{
    public class DeflateCoder
    {
        /// <summary>
        /// Data is interleaved as elem*contextCount+context but written context-major, so
        /// [x0,y0,z0,x1,y1,z1] with contextCount 3 goes out as x0,x1,y0,y1,z0,z1. A contextCount of
        /// zero throws DivideByZeroException.
        /// </summary>
        public static void encode(int[] data, Stream target, int contextCount)
        {
            // Passing true for leaveOpen means closing the compressor finishes the Deflate data
            // without closing target.
            DeflateStream zippedOut=new DeflateStream(target, CompressionMode.Compress,true);
            BinaryWriter outputBitStream = new BinaryWriter(zippedOut);
            outputBitStream.Write(data.Length);
            outputBitStream.Write(contextCount);
            int elems = data.Length / contextCount;
            for (int context_i = 0; context_i < contextCount; context_i++)
                for (int elem_i = 0; elem_i < elems; elem_i++)
                {
                    outputBitStream.Write(data[contextCount * elem_i + context_i]);


                }

                outputBitStream.Flush();
                zippedOut.Flush();
                // Close writes the final compressed block, so the output is incomplete without it.
                zippedOut.Close();
        }

        public static int[] decode(Stream source)
        {
            DeflateStream zippedIn = new DeflateStream(source, CompressionMode.Decompress);
            BinaryReader inputBitStream = new BinaryReader(zippedIn);
            int length = inputBitStream.ReadInt32();
            int contextCount=inputBitStream.ReadInt32();
            int elems = length/contextCount;
            int[] result = new int[length];
            for (int context_i = 0; context_i < contextCount; context_i++)
                for (int elem_i = 0; elem_i < elems; elem_i++)
                {
                    // Writes back to the same interleaved index the encoder read from, restoring
                    // the input order.
                    result[contextCount*elem_i+context_i] = inputBitStream.ReadInt32();
                    
                }
            return result;
        }
    }
}
