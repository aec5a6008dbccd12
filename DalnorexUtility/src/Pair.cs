/*
 * Mutable pair of values with value equality, so it can serve as a dictionary key, as in
 * StateMachine's transition table.
 */
using System;
using System.Linq;

namespace Dalnorex.Utility
{
    /// <summary>
    /// Light wrapper for a Tuple<A,B> type objects
    /// </summary>
    /// <typeparam name="TA">First object type</typeparam>
    /// <typeparam name="TB">Second object type</typeparam>
    public class Pair<TA, TB>
    {
        public TA First { get; set; }
        public TB Second { get; set; }

        public Pair()
        {
        }

        public Pair(TA first, TB second)
        {
            this.First = first;
            this.Second = second;
        }


        public override bool Equals(object obj)
        {
            // Any Pair closed over different type arguments is cast to null here, so it is never
            // equal.
            var p = obj as Pair<TA, TB>;
            if (p == null)
                return false;

            // A null element equals only null; a non-null element uses its own Equals.
            return (
                (this.First == null && p.First == null) || (this.First != null && this.First.Equals(p.First))
             ) && 
            (
                (this.Second == null && p.Second == null) || (this.Second != null && this.Second.Equals(p.Second))
                );
        }

        public override int GetHashCode()
        {
            // Element hashes are XORed, and a null element adds nothing, so Pair(a,b) and
            // Pair(b,a) hash alike, and Pair(1,1) hashes to 0. Changing First or Second while the
            // pair is a dictionary key changes its hash.
            int ret = 0;
            if (First != null)
                ret ^= First.GetHashCode();
            if (Second != null)
                ret ^= Second.GetHashCode();
            return ret;
        }

    }
}
