/*
 * Defines two small value types. LocEntryAsStrings bundles an id and a comment with a nested
 * string dictionary. Color is an RGBA value stored as four bytes, with byte and 0–1 float
 * accessors, a #AARRGGBB string form and channel-by-channel equality.
 */
using System;
using System.Collections.Generic;

namespace Dalnorex.Core
{
    public struct LocEntryAsStrings
    {
        public string LocId;
        public string Comment;
        /// <summary>
        /// Nested string-keyed map; the constructor stores the given reference, so the caller and
        /// this struct share the same dictionary.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Entries;
        
        public LocEntryAsStrings(string locId, string comment, Dictionary<string, Dictionary<string, string>> entries)
        {
            LocId = locId;
            Comment = comment;
            Entries = entries;
        }
    }
    
    // Replacement for http://msdn.microsoft.com/en-us/library/system.drawing.color.aspx - used in hot paths
    // where all we want is an RGBA value that can be piped to a shader
    // or otherwise compared in a Dictionary key situation.
    [System.Runtime.Serialization.DataContract]
    public struct Color
    {
        private byte R;
        private byte G;
        private byte B;
        private byte A;
        
        /// <summary>
        /// Only the four byte properties are DataMembers, so the float views and ARGB are not
        /// serialized separately.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public byte Red { get { return R; } set { R = value;} } 
        [System.Runtime.Serialization.DataMember]
        public byte Green { get { return G; } set { G = value;} } 
        [System.Runtime.Serialization.DataMember]
        public byte Blue { get { return B; } set { B = value;} }
        [System.Runtime.Serialization.DataMember]
        public byte Alpha { get { return A; } set {A = value;} }
        
        /// <summary>
        /// Float setters scale by 255 and truncate: 0.5 stores 127, and 1.0 stores 255.
        /// </summary>
        public float RedF { get { return R / 255.0f; } set { R = (byte)(value * 255); } }
        public float GreenF { get { return G / 255.0f;} set { G = (byte)(value * 255); } }
        public float BlueF { get { return B / 255.0f;} set { B = (byte)(value * 255); } }
        public float AlphaF { get { return A / 255.0f;} set { A = (byte)(value * 255); } }
        
        public string ARGB { get { return ToString(); } }

        public Color(int a, int r, int g, int b)
        {
            // In the default unchecked context the int-to-byte casts keep only the low 8 bits of
            // each argument, so 256 becomes 0.
            A = (byte)a;
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
        }
        
        public Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }
        
        public Color(float a, float r, float g, float b)
        {
            A = (byte)(a * 255);
            R = (byte)(r * 255);
            G = (byte)(g * 255);
            B = (byte)(b * 255);
        }
        
        public override string ToString()
        {
            // Alpha comes first: opaque red, built as (255, 255, 0, 0), prints as #FFFF0000.
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
        
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color(a, r, g, b);
        }
        
        public override bool Equals(object obj)
        {
            if (!(obj is Color))
                return false;
            
            Color right = (Color)obj;
            return Equal(this, right);
        }
        
        /// <summary>
        /// All four channels must match, including alpha; both Equals and the == operator end up
        /// here.
        /// </summary>
        public static bool Equal(Color left, Color right)
        {
            return
                left.A == right.A &&
                left.R == right.R &&
                left.G == right.G &&
                left.B == right.B;
        }
        
        public static bool operator ==(Color left, Color right)
        {
            return left.Equals(right);
        }
        
        public static bool operator !=(Color left, Color right)
        {
            return !(left == right);
        }
    }
}
