using System;
using System.Reflection;

namespace Dalnorex.Utility
{
    public static class GenericExtensions
    {
        // Sets variables in an instance of a class that derives from another class by copying from an instance of the parent class.
        public static void SetFromParentClass<TDstType, TSrcType>(this TDstType dst, TSrcType src)
            where TDstType : TSrcType
            where TSrcType : class
        {
            FieldInfo[] fields = typeof(TSrcType).GetFields();
            foreach (FieldInfo field in fields)
            {
                field.SetValue(dst, field.GetValue(src));
            }
        }

        // Sets variables in an instance of a class that derives from another class by copying from an instance of the child class.
        public static void SetFromChildClass<TDstType, TSrcType>(this TDstType dst, TSrcType src)
             where TDstType : class
             where TSrcType : TDstType
        {
            FieldInfo[] fields = typeof(TDstType).GetFields();
            foreach (FieldInfo field in fields)
            {
                field.SetValue(dst, field.GetValue(src));
            }
        }

        /// <summary>
        /// Assumes min &lt;= max. If min &gt; max, values below min return min.
        /// </summary>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        /// <remarks>
        /// This works fine on WIndows but fails publicy on Phone and Windows8 so we only use it for Unit tests.
        /// </remarks>
        public static void SetValue(this object obj, string memberName, object val)
        {
            // Throws NullReferenceException when no public field has this name.
            obj.GetType().GetField(memberName).SetValue(obj, val);
        }

        /// <summary>
        /// GetField because Windows Phone targets .NET 4.x subset and only has public properties.
        /// </summary>
        public static FieldInfo MelravikGetField(this Type type, string memberName)
        {
            return type.GetField(memberName);
        }

        public static string GetMethodName(this Delegate func)
        {
            return func.Method.Name;
        }
    }

}
