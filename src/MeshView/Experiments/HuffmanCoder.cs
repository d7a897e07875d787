/*
 * Compresses an array of ints into a stream using a separate Huffman code for each context, and
 * restores it. encode splits the data into contextCount groups, either interleaved (element d goes
 * to context d % contextCount) or as consecutive blocks when reorder is set. It then builds a tree
 * and a code table per group and writes a header, every tree, the element count and the
 * concatenated codes. decode reads the same layout back and walks the rebuilt trees bit by bit.
 * All bit input and output goes through the static buffer and position, which both entry points
 * reset, so encode must finish with FlushStream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Experiments
{
    public class HuffmanCoder
    {
        /// <summary>
        /// Byte being filled while writing or consumed while reading; bits go from the least
        /// significant end upward.
        /// </summary>
        private static byte buffer;
        /// <summary>
        /// Index 0..7 of the next bit inside buffer; 0 means a new byte must be written or read.
        /// </summary>
        private static int position;

        public static void encode(int[] data, Stream target, int contextCount, bool reorder)
        {
            position = 0;
            buffer = 0;

            HuffmanNode[] roots = new HuffmanNode[contextCount];
            Dictionary<int, bool[]>[] codeTables = new Dictionary<int, bool[]>[contextCount];

            for (int context = 0; context < contextCount; context++)
            {
                Dictionary<int, HuffmanNode> nodes = new Dictionary<int, HuffmanNode>();

                // Example with 10 values and 3 contexts: each context gets 3, and the leftover 1
                // goes to context 0 when interleaved (indices 0, 3, 6, 9) or to context 2 when
                // reordered (indices 6..9).
                int valueCount = data.Length / contextCount;
                if (!reorder && context < data.Length % contextCount) valueCount++; // the rest goes round-robin
                if (reorder && context == contextCount - 1) valueCount += data.Length % contextCount; // or to the last block
                for (int d = 0; d < valueCount; d++)
                {
                    int val;
                    if (!reorder)
                        val = data[d * contextCount + context];
                    else
                        val = data[context * (data.Length / contextCount) + d];

                    // Counts how often each distinct value occurs; each key becomes one leaf, so
                    // leaf values within one tree are distinct.
                    if (nodes.ContainsKey(val))
                    {
                        nodes[val].weight++;
                    }
                    else
                    {
                        nodes[val] = new HuffmanNode(1, val);
                    }
                }

                HuffmanNode[] leaves = new HuffmanNode[nodes.Values.Count];

                int index = 0;
                foreach (HuffmanNode n in nodes.Values)
                {
                    leaves[index] = n;
                    index++;
                }

                // Ascending weight, so the front of queue1 holds the lightest leaves.
                Array.Sort(leaves);

                // With a single distinct value the root is that leaf and its code is empty; decode
                // then emits it without reading any bits.
                if (leaves.Length > 1)
                {
                    // Two-queue construction: queue1 holds the sorted leaves and queue2 collects
                    // joined nodes in the order they are made, so the two lightest nodes are
                    // looked for among the first two of each queue.
                    List<HuffmanNode> queue1 = new List<HuffmanNode>(leaves);
                    List<HuffmanNode> queue2 = new List<HuffmanNode>();

                    while (queue1.Count + queue2.Count > 1)
                    {
                        List<HuffmanNode> queueItems = new List<HuffmanNode>();
                        if (queue1.Count > 1) queueItems.Add(queue1[1]);
                        if (queue1.Count > 0) queueItems.Add(queue1[0]);

                        if (queue2.Count > 1) queueItems.Add(queue2[1]);
                        if (queue2.Count > 0) queueItems.Add(queue2[0]);

                        // Sorts up to four candidates by weight and takes the two lightest.
                        HuffmanNode[] joinTargets = queueItems.ToArray();
                        Array.Sort(joinTargets);
                        HuffmanNode n1 = joinTargets[0];
                        HuffmanNode n2 = joinTargets[1];

                        // Leaves are located in queue1 by their data value, and joined nodes in
                        // queue2 by the counter value Join gave them, so each picked node is
                        // removed from the queue it came from.
                        if (n1.isLeaf)
                        {
                            if (queue1[0].value == n1.value) queue1.RemoveAt(0); else queue1.RemoveAt(1);
                        }
                        else
                        {
                            if (queue2[0].value == n1.value) queue2.RemoveAt(0); else queue2.RemoveAt(1);
                        }

                        if (n2.isLeaf)
                        {
                            if (queue1[0].value == n2.value) queue1.RemoveAt(0); else queue1.RemoveAt(1);
                        }
                        else
                        {
                            if (queue2[0].value == n2.value) queue2.RemoveAt(0); else queue2.RemoveAt(1);
                        }

                        // The new node's weight is the sum of the two picked nodes, and it goes to
                        // the back of queue2.
                        queue2.Add(n1.Join(n2));
                    }

                    roots[context] = queue2[0];
                }
                else
                {
                    roots[context] = leaves[0];
                }

                codeTables[context] = new Dictionary<int, bool[]>();
                // Maps each value to its bit path from this root.
                fillCodeTable(codeTables[context], new List<bool>(), roots[context]);
            }



            // Header: a 10-bit context count, 1 reorder bit, then each tree; every int is written
            // lowest bit first.
            writeInt((uint)contextCount, 10, target);
            writeBit(target, reorder);
            for (int context = 0; context < contextCount; context++)
            {
                encodeTable(roots[context], target);
            }

            // The 30-bit element count tells decode where to stop, so the padding bits after the
            // last code are ignored.
            writeInt((uint)data.Length, 30, target);
            // Block size for reorder; Math.Min puts the leftover tail into the last context,
            // matching the counts above. With 10 values and 3 contexts, d = 9 gives 9 / 3 = 3,
            // which is clamped to 2.
            int dataPerContext = data.Length / contextCount;
            for (int d = 0; d < data.Length; d++)
            {
                bool[] code;
                if (!reorder)
                    code = codeTables[d % contextCount][data[d]];
                else
                    code = codeTables[Math.Min(d / dataPerContext, contextCount - 1)][data[d]];

                for (int i = 0; i < code.Length; i++)
                {
                    writeBit(target, code[i]);
                }
            }

            // Writes the partly filled last byte; its unused high bits stay zero.
            FlushStream(target);
        }

        public static int[] decode(Stream source)
        {
            position = 0;
            buffer = 0;

            // Reads fields in the same order and widths that encode wrote them.
            int contextCount = (int)readInt(10, source);
            bool reorder = readBit(source);
            HuffmanNode[] roots = new HuffmanNode[contextCount];

            for (int context = 0; context < contextCount; context++)
            {
                // Empty node that decodeNode fills in, turning it into a leaf or giving it
                // children.
                roots[context] = new HuffmanNode(0, 0);
                decodeTable(roots[context], source);
            }

            int dataCount = (int)readInt(30, source);
            int[] data = new int[dataCount];

            int i = 0;
            int currentContext = 0;
            HuffmanNode currentHead = roots[currentContext];
            // Each value is found by following bits from the current root down to a leaf. The
            // context then advances the same way encode picked tables: round-robin, or by block
            // with the tail clamped to the last context.
            while (i < dataCount)
            {
                if (currentHead.isLeaf)
                {
                    data[i] = currentHead.value;
                    i++;

                    currentContext++;
                    if (currentContext == contextCount) currentContext = 0;
                    if (reorder) currentContext = Math.Min(i / (dataCount / contextCount), contextCount - 1);
                    currentHead = roots[currentContext];
                }
                else
                {
                    // A 1 bit goes right and a 0 bit goes left, matching the codes built by
                    // fillCodeTable.
                    if (readBit(source))
                    {
                        currentHead = currentHead.right;
                    }
                    else
                    {
                        currentHead = currentHead.left;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Leaf values are stored as offsets from the tree's smallest value, so bitCount only has
        /// to cover max - min. Example: min 3 and max 10 give 8 values and ceil(log2 8) = 3 bits;
        /// min 0 and max 8 give 9 values and 4 bits; a single value needs 0 bits.
        /// </summary>
        private static void encodeTable(HuffmanNode root, Stream s)
        {
            int min = root.GetMinValue();
            int max = root.GetMaxValue();
            int bitCount = (int)Math.Ceiling(Math.Log(max - min + 1, 2.0));

            // min is written as a sign bit followed by its 30-bit magnitude.
            if (min < 0)
            {
                writeBit(s, true);
                writeInt((uint)-min, 30, s);
            }
            else
            {
                writeBit(s, false);
                writeInt((uint)min, 30, s);
            }

            writeInt((uint)bitCount, 6, s);

            encodeNode(root, s, min, bitCount);
        }

        private static void decodeTable(HuffmanNode root, Stream s)
        {
            bool sign = readBit(s);
            int min = (int)readInt(30, s);

            if (sign) min = -min;
            int bitCount = (int)readInt(6, s);

            decodeNode(root, s, min, bitCount);
        }

        /// <summary>
        /// Preorder layout: a leaf is a 1 followed by its offset, an inner node is a 0 followed by
        /// its left subtree and then its right subtree; decodeNode reads the same shape
        /// recursively.
        /// </summary>
        private static void encodeNode(HuffmanNode node, Stream s, int min, int bitCount)
        {
            if (node.isLeaf)
            {
                writeBit(s, true);
                writeInt((uint)(node.value - min), bitCount, s);
            }
            else
            {
                writeBit(s, false);
                encodeNode(node.left, s, min, bitCount);
                encodeNode(node.right, s, min, bitCount);
            }
        }

        private static void decodeNode(HuffmanNode node, Stream s, int min, int bitCount)
        {
            if (readBit(s))
            {
                node.value = (int)readInt(bitCount, s) + min;
                node.isLeaf = true;
            }
            else
            {
                node.isLeaf = false;
                node.left = new HuffmanNode(0, 0);
                decodeNode(node.left, s, min, bitCount);
                node.right = new HuffmanNode(0, 0);
                decodeNode(node.right, s, min, bitCount);
            }
        }

        /// <summary>
        /// Builds codes with a depth-first walk over one shared list. A 0 is appended for the left
        /// child, overwritten with 1 for the right child, and removed on return so the caller's
        /// prefix is restored.
        /// </summary>
        private static void fillCodeTable(Dictionary<int, bool[]> codetable, List<bool> code, HuffmanNode node)
        {
            if (node.isLeaf)
            {
                if (!codetable.ContainsKey(node.value))
                {
                    codetable.Add(node.value, code.ToArray());
                }
                else
                {
                    // A value reached a second time is reported, and it keeps its first code.
                    Console.WriteLine("Huffmann failure");
                }
            }
            else
            {
                code.Add(false);
                fillCodeTable(codetable, code, node.left);
                code[code.Count - 1] = true;
                fillCodeTable(codetable, code, node.right);
                code.RemoveAt(code.Count - 1);
            }
        }


        /// <summary>
        /// Sets the bit at the current position when bit is true; every eighth bit writes the byte
        /// out and starts a new one.
        /// </summary>
        private static void writeBit(Stream s, bool bit)
        {
            if (bit)
            {
                switch (position)
                {
                    case 0: buffer += 1; break;
                    case 1: buffer += 2; break;
                    case 2: buffer += 4; break;
                    case 3: buffer += 8; break;
                    case 4: buffer += 16; break;
                    case 5: buffer += 32; break;
                    case 6: buffer += 64; break;
                    case 7: buffer += 128; break;
                }
            }

            position++;

            if(position == 8)
            {
                position = 0;
                s.WriteByte(buffer);
                buffer = 0;
            }
        }

        /// <summary>
        /// Writes the low bitCount bits of n, least significant first; higher bits of n are
        /// dropped.
        /// </summary>
        private static void writeInt(uint n, int bitCount, Stream s)
        {
            uint mask = 1;
            for (int i = 0; i < bitCount; i++)
            {
                if ((mask & n) != 0)
                    writeBit(s, true);
                else
                    writeBit(s, false);

                mask *= 2;
            }
        }

        /// <summary>
        /// Rebuilds a value from bitCount bits read least significant first, the same order
        /// writeInt uses.
        /// </summary>
        private static uint readInt(int bitCount, Stream s)
        {
            uint n = 0;
            uint mask = 1;
            for (int c = 0; c < bitCount; c++)
            {
                if (readBit(s))
                {
                    n += mask;
                }

                mask *= 2;
            }

            return n;
        }
        
        private static void FlushStream(Stream s)
        {
            if (position != 0)
            {
                s.WriteByte(buffer);
                position = 0;
            }
        }

        /// <summary>
        /// Loads a new byte whenever position is back at 0, then returns its bits from lowest to
        /// highest, mirroring writeBit.
        /// </summary>
        private static bool readBit(Stream s)
        {
            if (position == 0)
            {
                buffer = (byte)s.ReadByte();
            }
            
            bool bit = false;

            switch (position)
            {
                case 0: bit = (buffer & 1) > 0; break;
                case 1: bit = (buffer & 2) > 0; break;
                case 2: bit = (buffer & 4) > 0; break;
                case 3: bit = (buffer & 8) > 0; break;
                case 4: bit = (buffer & 16) > 0; break;
                case 5: bit = (buffer & 32) > 0; break;
                case 6: bit = (buffer & 64) > 0; break;
                case 7: bit = (buffer & 128) > 0; break;
            }

            position++;

            if (position == 8)
                position = 0;

            return bit;
        }
    }
}
