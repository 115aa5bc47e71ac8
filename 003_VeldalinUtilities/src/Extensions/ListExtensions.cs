/*
 * Adds list helpers for in-place removal of matching items and for splitting a list into
 * fixed-size pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldalin.Utilities.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// This will loop over the entire list and test the boolean expression.
        /// It will removeAt(i) the index where true, `n` times where `n` is number of items that are true.
        /// </summary>
        public static void RemoveWhere<T>(this IList<T> iList, Func<T, bool> selector)
        {
            IEnumerable<T> itemsToRemove = iList.Where(selector);
            // Matches are collected into a set before anything is removed, so the list is not
            // changed while Where enumerates it. Membership then uses the item type's equality.
            HashSet<T> itemsToRemoveSet = new HashSet<T>(itemsToRemove);

            if (itemsToRemove is List<T> asList)
            {
                asList.RemoveAll(itemsToRemoveSet.Contains);
            }
            else
            {
                // i advances only when nothing is removed, because RemoveAt shifts the next item
                // into index i.
                for (int i = 0; i < iList.Count;)
                {
                    if (itemsToRemoveSet.Contains(iList[i]))
                    {
                        iList.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
        }

        public static IEnumerable<IList<T>> Chunk<T>(this IList<T> source, int chunkSize)
        {
            while (source.Any())
            {
                yield return source.Take(chunkSize).ToList();
                // Each pass copies the remainder into a new list. For example, 5 items with size 2
                // give chunks of 2, 2 and 1.
                source = source.Skip(chunkSize).ToList();
            }
        }
    }
}
