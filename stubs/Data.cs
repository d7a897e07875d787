// Stand-in for the MVE framework (Zcu.Mve.Core, Zcu.Mve.Numerics, Zcu.Mve.Strings): the plain
// data types that the modules pass on. Not the framework itself.
using System;
using System.Collections;
using System.Globalization;

namespace Zcu.Mve.Core
{
    /// <summary>
    /// An array whose elements are all of one type.
    /// </summary>
    public class UniformDataArray : IEnumerable
    {
        Array items;

        public UniformDataArray(Type elementType, int count)
        {
            items = Array.CreateInstance(elementType, count);
        }

        public Type ElementType
        {
            get { return items.GetType().GetElementType(); }
        }

        public int Count
        {
            get { return items.Length; }
        }

        public object this[int index]
        {
            get { return items.GetValue(index); }
            set { items.SetValue(value, index); }
        }

        /// <summary>
        /// Copies the array with its elements; the value-type elements (points, cells) are copied by value.
        /// </summary>
        public object DeepCopy()
        {
            UniformDataArray copy = new UniformDataArray(ElementType, 0);
            copy.items = (Array)items.Clone();
            return copy;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public static class Globals
    {
        /// <summary>
        /// Number format of the files: invariant, with '.' as the decimal point.
        /// </summary>
        public static NumberFormatInfo nfi = CultureInfo.InvariantCulture.NumberFormat;
    }
}

namespace Zcu.Mve.Numerics
{
    public class Scalar
    {
        public Scalar(double value)
        {
            Value = value;
        }

        public double Value { get; private set; }
    }

    public class Integer
    {
        public Integer(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }
    }
}

namespace Zcu.Mve.Strings
{
    public class MveString
    {
        public MveString(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
