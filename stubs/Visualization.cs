// Stand-in for the MVE framework (Zcu.Mve.Visualization): grids, points and cells as far as
// the modules of this project use them. Not the framework itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Zcu.Mve.Core;

namespace Zcu.Mve.Visualization
{
    public struct Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X;
        public double Y;
        public double Z;
    }

    public struct Normal3D
    {
        public Normal3D(double nx, double ny, double nz)
        {
            Nx = nx;
            Ny = ny;
            Nz = nz;
        }

        public double Nx;
        public double Ny;
        public double Nz;
    }

    /// <summary>
    /// A triangle cell: the indices of its three points.
    /// </summary>
    public struct Triangle
    {
        public int V1;
        public int V2;
        public int V3;

        public int this[int index]
        {
            get { return index == 0 ? V1 : index == 1 ? V2 : V3; }
            set
            {
                if (index == 0) V1 = value;
                else if (index == 1) V2 = value;
                else V3 = value;
            }
        }
    }

    /// <summary>
    /// An unstructured grid: points, named cell arrays and named point attributes.
    /// </summary>
    public class UnstrGrid
    {
        Dictionary<string, UniformDataArray> cells = new Dictionary<string, UniformDataArray>();
        Dictionary<string, UniformDataArray> pointAttrs = new Dictionary<string, UniformDataArray>();

        public UniformDataArray Points { get; set; }

        public void AddCells(string name, UniformDataArray array)
        {
            cells.Add(name, array);
        }

        public UniformDataArray[] GetCells(Type type)
        {
            return cells.Values.Where(a => a.ElementType == type).ToArray();
        }

        public void AddPointAttrs(string name, UniformDataArray array)
        {
            pointAttrs.Add(name, array);
        }

        public UniformDataArray[] GetPointAttrs(Type type)
        {
            return pointAttrs.Values.Where(a => a.ElementType == type).ToArray();
        }
    }

    public class TriangleMesh : UnstrGrid
    {
    }
}
