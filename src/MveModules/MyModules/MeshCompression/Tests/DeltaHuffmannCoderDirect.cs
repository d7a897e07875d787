/*
 * Delta-codes an int array in its given order and Huffman-codes the differences after a raw
 * context-count header; decode sums the differences back.
 */
using Zcu.Mve.Core;
using Zcu.Mve.Visualization;
using Zcu.Mve.Numerics;
using Zcu.Mve.Strings;
using System.IO;

namespace Experiments
{
    class DeltaHuffmannCoderDirect
    {
        public static void encode(int[] data, Stream target, int contextCount)
        {
            // The caller's array is overwritten with the differences.
            for (int a = data.Length - 1; a > 0; a--)
            {
                data[a] = data[a] - data[a - 1];
            }
            BinaryWriter outputBitStream = new BinaryWriter(target);
            outputBitStream.Write(contextCount);
            outputBitStream.Flush();


            HuffmanCoder.encode(data, target, 1,true);
        }

        public static int[] decode(Stream source)
        {
            BinaryReader inputBitStream = new BinaryReader(source);
            // The header must be read so the Huffman decoder starts at its own data.
            int contextCount=inputBitStream.ReadInt32();
            int[] result = HuffmanCoder.decode(source); 
            for (int k = 1; k < result.Length; k++)
            {
                result[k] += result[k - 1];
            }
            return result;
        }
    }
}
