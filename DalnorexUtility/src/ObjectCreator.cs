/*
 * Resolves a type from its name and creates an instance through its parameterless constructor.
 */
using System;

namespace Dalnorex.Utility
{
    public static class ObjectCreator
    {

        public static object CreateInstance(string typeName)
        {
            return Activator.CreateInstance(GetType(typeName));
        }

        public static Type GetType(string typeName)
        {
            // Without an assembly-qualified name, Type.GetType finds only types in the calling
            // assembly or the core library, so the fallback searches every loaded assembly in turn
            // and takes the first match.
            Type t = Type.GetType(typeName);
            if (t == null)
            {
                foreach (var assem in AppDomain.CurrentDomain.GetAssemblies())
                {
                    t = assem.GetType(typeName);
                    if (t != null)
                        return t;
                }
            }
            // Null when nothing matches, which makes CreateInstance throw.
            return t;
        }

    }
}
