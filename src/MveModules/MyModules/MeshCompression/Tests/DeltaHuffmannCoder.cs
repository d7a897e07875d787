/*
 * Encodes an int array by regrouping it context-major, replacing each value with its difference
 * from the previous one, and Huffman-coding the differences after a raw context-count header.
 * decode reads the header, decodes the differences, sums them back up and restores the interleaved
 * order.
 */
using Zcu.Mve.Core;
using Zcu.Mve.Visualization;
using Zcu.Mve.Numerics;
using Zcu.Mve.Strings;
using System.IO;

namespace Experiments
{
    public class DeltaHuffmannCoder
    {
        public static void encode(int[] data, Stream target, int contextCount)
        {
            int[] values = new int[data.Length];
            // Only elems*contextCount values are gathered, so data.Length should be a multiple of
            // contextCount.
            int elems = data.Length / contextCount;
            int k=0;
            for (int context_i = 0; context_i < contextCount; context_i++){
              for (int elem_i = 0; elem_i < elems; elem_i++)
            {
                values[k] = data[contextCount * elem_i + context_i];

                k++;
            }
            }

            // The loop runs backwards so each subtraction still sees the original previous value:
            // [5,7,6] becomes [5,2,-1].
            for (int a = values.Length - 1; a > 0; a--)
            {
                values[a] = values[a] - values[a - 1];
            }
            BinaryWriter outputBitStream = new BinaryWriter(target);
            outputBitStream.Write(contextCount);
            // The header is flushed before HuffmanCoder writes to the same stream, so the count
            // precedes the coded data.
            outputBitStream.Flush();
            

            HuffmanCoder.encode(values, target, 1,false);
        }

        public static int[] decode(Stream source)
        {
            BinaryReader inputBitStream = new BinaryReader(source);
            int contextCount=inputBitStream.ReadInt32();
            int[] result = HuffmanCoder.decode(source); 
            for (int k = 1; k < result.Length; k++)
            {
                // Running sums undo the deltas: [5,2,-1] becomes [5,7,6].
                result[k] += result[k - 1];
            }
            int elems = result.Length / contextCount;
            int[] resultPointCoords = new int[result.Length];
            for (int elem_i = 0; elem_i < elems; elem_i++)
                for (int context_i = 0; context_i < contextCount; context_i++)
                {
                    // Turns context-major order back into interleaved order. With 2 elements and 3
                    // contexts, result[1] (x1) goes to index 3.
                    resultPointCoords[elem_i * contextCount + context_i] = result[context_i * elems + elem_i];
                }
            return resultPointCoords;
        }
    }
}
