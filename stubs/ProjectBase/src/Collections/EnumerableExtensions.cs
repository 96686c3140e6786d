// Stand-in for the outside ProjectBase framework's collection helpers: only the Except overload
// this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectBase.Collections
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items of first that match no item of second under the given equality.
        /// </summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> equals)
        {
            return first.Where(item => !second.Any(other => equals(item, other)));
        }
    }
}
