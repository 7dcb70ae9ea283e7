/*
 * Adds an item to a list only when it is not null, silently skipping nulls.
 */
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.Extensions
{
    public static class ListTExtensions
    {
        public static void AddNotNull<T>(this List<T> list, T item)
        {
            if (item != null)
            {
                list.Add(item);
            }
        }
    }
}
