/*
 * Appends slides to an observable collection one at a time, so each slide raises its own
 * CollectionChanged. The same collection is returned for chaining, and a null list throws.
 */
using CalvoDor2.Core.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CalvoDor2.Controls.Extensions
{
    public static class ObservableCollectionExtension
    {
        /// <summary>
        /// Extension of add range to observablecollection
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="slides"></param>
        /// <returns></returns>
        public static ObservableCollection<Slide> AddRange(this ObservableCollection<Slide> collection, List<Slide> slides)
        {
            foreach (var slide in slides)
            {
                collection.Add(slide);
            }
            return collection;
        }
    }
}
