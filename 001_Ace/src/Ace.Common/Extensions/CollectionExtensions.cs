using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ace.Common.Extensions
{
	public static class CollectionExtensions
	{
		public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
		{
			return new ObservableCollection<T>(source);
		}

		/// <summary>
		/// Removes every item that matches the predicate.
		/// </summary>
		/// <returns>The number of items removed.</returns>
		public static int RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> predicate)
		{
			var items = collection.Where(predicate).ToList();
			foreach (var item in items)
			{
				collection.Remove(item);
			}

			return items.Count;
		}
	}
}
