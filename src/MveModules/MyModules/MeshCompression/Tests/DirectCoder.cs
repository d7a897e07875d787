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
            if (max - min < 255)
            {
                for (int a = 0; a < data.Length; a++)
                {
                    outputBitStream.Write((byte)(data[a] - min));
                }
            }
            else
            {
                for (int a = 0; a < data.Length; a++)
                {
                    outputBitStream.Write((UInt16)(data[a] - min));
                }
            }
            outputBitStream.Flush();
        }

        public static int[] decode(Stream source)
        {
            BinaryReader inputBitStream = new BinaryReader(source);
            int length = inputBitStream.ReadInt32();
            int min = inputBitStream.ReadInt32();
            bool wide = source.Length - source.Position >= 2L * length; // encode wrote UInt16s when max - min >= 255
            int[] result = new int[length];
            for (int a = 0; a < length; a++)
            {
                result[a] = min + (wide ? inputBitStream.ReadUInt16() : inputBitStream.ReadByte());
            }
            return result;
        }
    }
}
