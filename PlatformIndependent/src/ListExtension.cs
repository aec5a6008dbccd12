/*
 * Two List helpers: one builds a new list with each element cast to a derived type, and one counts
 * the elements that match a predicate.
 */
using System;
using System.Collections.Generic;

public static class ListExtension
	{
		public static List<SubClass> ToSubclass<BaseClass, SubClass> (this List<BaseClass> listToConvert) where SubClass : BaseClass
		{
			List<SubClass> newList = new List<SubClass> ();
			foreach (BaseClass bc in listToConvert) {
				// An element that is not a SubClass throws InvalidCastException, and no list is
				// returned.
				newList.Add ((SubClass)(object)bc);
			}
			return newList;
		}

		public static int CountMatches<BaseClass> (this List<BaseClass> self, Predicate<BaseClass> matchPredicate)
		{
			int result = 0;
			for (int i = 0; i < self.Count; i++) {
				if (matchPredicate (self [i]))
					result++;
			}
			return result;
		}
}
