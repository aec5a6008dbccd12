/*
 * Stores a width-by-height grid of T in one flat row-major array and reads or writes cells by (x,
 * y) at index x + width * y. A zero dimension still gets a one-cell backing array.
 */
using System.Diagnostics;

namespace Dalnorex
{
    public class Array2D<T>
    {
        private T[] _data;
        private int _width;
        private int _widthMult;
        private int _height;
        
        public int Width
        {
            get { return _width; }
        }
        
        public int Height
        {
            get { return _height; }
        }
        
        public Array2D(int width, int height)
        {
            Debug.Assert(width >= 0 && height >= 0);
            _width = width;
            _height = height;
            // A zero width or height is stored as 1, so cell (0,0) exists and the asserts' x == 0
            // / y == 0 allowance stays inside the array.
            _widthMult = (width == 0 ? 1 : width);
            if (height == 0)
                height = 1;
            _data = new T[_widthMult * height];
        }
        
        public T Get(int x, int y)
        {
            Debug.Assert((x >= 0 && (x < Width || x == 0)) && (y >= 0 && (y < Height || y == 0)));
            return _data[x + _widthMult * y];
        }
        
        public void Set(int x, int y, T value)
        {
            Debug.Assert((x >= 0 && (x < Width || x == 0)) && (y >= 0 && (y < Height || y == 0)));
            _data[x + _widthMult * y] = value;
        }
    }
}
