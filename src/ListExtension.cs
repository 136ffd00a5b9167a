/*
 * Returns a new list in random order by sorting on one random key per element, leaving the source
 * list unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grammarian
{
    public static class ListExtension
    {
        private static Random m_random = new Random();
        public static List<T> Shuffle<T>(this List<T> source)
        {
            return source.OrderBy(x => m_random.Next()).ToList();
        }
    }
}
