/*
 * Stores a width-by-height-by-depth grid of T in one flat array, with x varying fastest, then y,
 * then z. Zero dimensions are stored as 1, so cell (0,0,0) always exists. The IntVector3 read
 * overload maps any out-of-range flat index to cell 0. The other accessors leave range checking to
 * debug asserts and to the array's own bounds.
 */
using System.Diagnostics;
using Dalnorex.Math;

namespace Dalnorex
{
    public class Array3D<T>
    {
        private T[] _data;
        private int _width;
        private int _widthMult;
        private int _height;
        private int _heightMult;
        private int _depth;
        
        public int Width
        {
            get { return _width; }
        }
        
        public int Height
        {
            get { return _height; }
        }
        
        public int Depth
        {
            get { return _depth; }
        }
        
        public Array3D(int width, int height, int depth)
        {
            _width = width;
            _height = height;
            _depth = depth;
            _widthMult = (width == 0 ? 1 : width);
            _heightMult = (height == 0 ? 1 : height);
            if (depth == 0)
                depth = 1;
            _data = new T[_widthMult * _heightMult * depth];
        }
        
        public T Get(int x, int y, int z)
        {
            Debug.Assert((x >= 0 && (x < Width || x == 0)) &&
                         (y >= 0 && (y < Height || y == 0)) &&
                         (z >= 0 && (z < Depth || z == 0)));
            // Example: in a 4x3x2 array, (1, 2, 1) maps to 1 + 4 * (2 + 3 * 1) = 21, one of 24
            // cells.
            return _data[x + _widthMult * (y + _heightMult * z)];
        }

        public T Get(IntVector3 coords)
        {
            Debug.Assert((coords.X >= 0 && (coords.X < Width || coords.X == 0)) &&
                         (coords.Y >= 0 && (coords.Y < Height || coords.Y == 0)) &&
                         (coords.Z >= 0 && (coords.Z < Depth || coords.Z == 0)));
            // Only the combined flat index is range-checked here. Per-axis limits are enforced by
            // the assert alone, and only in debug builds.
            var i = coords.X + _widthMult * (coords.Y + _heightMult * coords.Z);
            // Any out-of-range index reads cell 0 instead of throwing.
            if (i < 0 || i >= _data.Length)
            {
                i = 0;
            }
            return _data[i];
        }

        public void Set(int x, int y, int z, T value)
        {
            Debug.Assert((x >= 0 && (x < Width || x == 0)) &&
                         (y >= 0 && (y < Height || y == 0)) &&
                         (z >= 0 && (z < Depth || z == 0)));
            _data[x + _widthMult * (y + _heightMult * z)] = value;
        }

        public void Set(IntVector3 coords, T value)
        {
            Debug.Assert((coords.X >= 0 && (coords.X < Width || coords.X == 0)) &&
                         (coords.Y >= 0 && (coords.Y < Height || coords.Y == 0)) &&
                         (coords.Z >= 0 && (coords.Z < Depth || coords.Z == 0)));
            // Unlike the matching Get, an out-of-range index here throws from the array instead of
            // falling back to cell 0.
            _data[coords.X + _widthMult * (coords.Y + _heightMult * coords.Z)] = value;
        }
    }
}
