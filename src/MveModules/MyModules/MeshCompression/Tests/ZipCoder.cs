/*
 * Stores an int array through a GZip stream. A length and context-count header is followed by the
 * values grouped by context, and everything is first built in a memory buffer that is then
 * compressed in one write. decode reads it back into the original interleaved order.
 */
using System.IO.Compression;
using System.IO;

namespace Experiments
{
    public class ZipCoder
    {
        public static void encode(int[] data, Stream target, int contextCount)
        {
            // Passing true for leaveOpen keeps target open after the GZip stream is closed.
            GZipStream zippedOut = new GZipStream(target, CompressionMode.Compress, true);

            MemoryStream dataOut = new MemoryStream();
            BinaryWriter outputBitStream = new BinaryWriter(dataOut);
            outputBitStream.Write(data.Length);
            outputBitStream.Write(contextCount);
            int elems = data.Length / contextCount;
            // Writes the values context-major: [x0,y0,z0,x1,y1,z1] with contextCount 3 becomes
            // x0,x1,y0,y1,z0,z1.
            for (int context_i = 0; context_i < contextCount; context_i++)
                for (int elem_i = 0; elem_i < elems; elem_i++)
                {
                    outputBitStream.Write(data[contextCount * elem_i + context_i]);


                }
                outputBitStream.Flush();  
                dataOut.Position = 0; 
                byte[] buff=dataOut.GetBuffer();
                zippedOut.Write(buff, 0, buff.Length);
                zippedOut.Flush();
          // Close writes the GZip trailer, so the output is incomplete without it.
          zippedOut.Close();
        }

        public static int[] decode(Stream source)
        {
            GZipStream zippedIn = new GZipStream(source, CompressionMode.Decompress);
            BinaryReader inputBitStream = new BinaryReader(zippedIn);
            int length = inputBitStream.ReadInt32();
            int contextCount=inputBitStream.ReadInt32();
            int elems = length/contextCount;
            int[] result = new int[length];
            for (int context_i = 0; context_i < contextCount; context_i++)
                for (int elem_i = 0; elem_i < elems; elem_i++)
                {
                    // Writes each value back to the interleaved index the encoder read it from.
                    result[contextCount*elem_i+context_i] = inputBitStream.ReadInt32();
                    
                }
            return result;
        }
    }
}
