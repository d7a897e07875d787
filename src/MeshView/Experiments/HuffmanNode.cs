/*
 * Tree node for the Huffman coder. A leaf holds a data value and its frequency, while Join creates
 * an inner node whose weight is the sum of its two children. Nodes compare by weight only, so
 * arrays of them sort lightest first.
 */
using System;
using System.Linq;

namespace Experiments
{
    class HuffmanNode : IComparable<HuffmanNode>
    {
        public bool isLeaf = true;
        public int value;
        public int weight;
        /// <summary>
        /// Counter shared by all nodes; each Join stores the next value in the new node, so joined
        /// nodes can be told apart by value.
        /// </summary>
        public static int index = 0;

        public HuffmanNode left;
        public HuffmanNode right;
        public HuffmanNode parent;

        public HuffmanNode(int weight, int value)
        {
            this.weight = weight;
            this.value = value;
        }

        public HuffmanNode Join(HuffmanNode target)
        {
            HuffmanNode r = new HuffmanNode(this.weight + target.weight, 0);
            
            r.left = this;
            r.right = target;

            this.parent = r;
            target.parent = r;

            r.isLeaf = false;
            r.value = index;

            index++;
            return r;
        }

        /// <summary>
        /// Smallest leaf value in the subtree, found recursively; together with GetMaxValue it
        /// sizes the leaf fields of a table.
        /// </summary>
        public int GetMinValue()
        {
            if (isLeaf) return value;
            else return Math.Min(left.GetMinValue(), right.GetMinValue());
        }

        public int GetMaxValue()
        {
            if (isLeaf) return value;
            else return Math.Max(left.GetMaxValue(), right.GetMaxValue());
        }
        
        public int CompareTo(HuffmanNode other)
        {
            return this.weight.CompareTo(other.weight);
        }
    }
}
