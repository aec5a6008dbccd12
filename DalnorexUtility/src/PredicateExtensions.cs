using System;

namespace Dalnorex.Utility
{
    public static class PredicateExtensions
    {
        /// <summary>
        /// Calls a predicate that may be null and returns defaultVal when it is null.
        /// </summary>
        public static bool SafeInvoke<TArgType>(this Predicate<TArgType> _this, TArgType arg, bool defaultVal)
        {
            if (_this != null)
                return _this(arg);
            else
                return defaultVal;
        }
    }
}
