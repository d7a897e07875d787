/*
 * Stores an int array as offsets from its minimum, using one, two or four bytes per value
 * depending on the value range. A header of length, min and max lets decode repeat the same width
 * choice.
 */
using System;
using Zcu.Mve.Core;
using Zcu.Mve.Visualization;
using Zcu.Mve.Numerics;
using Zcu.Mve.Strings;
using System.IO;

namespace Experiments
{
    public class DirectCoder
    {
        public static void encode(int[] data, Stream target, int contextCount)
        {
            int min = int.MaxValue;
            int max = int.MinValue;
            for (int a = 0; a < data.Length; a++)
            {
                if (data[a] < min) min = data[a];
                if (data[a] > max) max = data[a];
            }
            BinaryWriter outputBitStream = new BinaryWriter(target);
            outputBitStream.Write(data.Length);
            outputBitStream.Write(min);
            outputBitStream.Write(max);
            // Ranges below 255 use one byte and ranges below 65535 use two. For example, min -3
            // and max 200 give range 203, so 10 is stored as the byte 13.
            if (max - min < 255)
            {
                for (int a = 0; a < data.Length; a++)
                {
                    outputBitStream.Write((byte)(data[a] - min));
                }
            }
            else if (max - min < 65535)
            {
                for (int a = 0; a < data.Length; a++)
                {
                    outputBitStream.Write((UInt16)(data[a] - min));
                }
            }
            else
            {
                for (int a = 0; a < data.Length; a++)
                {
                    outputBitStream.Write(data[a] - min);
                }
            }
            outputBitStream.Flush();
        }

        public static int[] decode(Stream source)
        {
            BinaryReader inputBitStream = new BinaryReader(source);
            int length = inputBitStream.ReadInt32();
            int min = inputBitStream.ReadInt32();
            int max = inputBitStream.ReadInt32();
            int[] result = new int[length];
            for (int a = 0; a < length; a++)
            {
                // The width is rederived from the stored min and max, so no separate width flag is
                // written.
                result[a] = min + (max - min < 255 ? inputBitStream.ReadByte() : max - min < 65535 ? inputBitStream.ReadUInt16() : inputBitStream.ReadInt32());
            }
            return result;
        }
    }
}
