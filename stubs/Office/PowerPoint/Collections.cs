// Stands in for the COM collections of PowerPoint's object model (Microsoft.Office.Interop.PowerPoint):
// 1-based Item(index) and indexer, Count and enumeration; the document and slide-show windows.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.PowerPoint
{
    public abstract class HostCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();

        public int Count => Items.Count;

        [System.Runtime.CompilerServices.IndexerName("ItemOf")]
        public T this[int index] => Item(index);

        public T Item(int index)
        {
            if (index < 1 || index > Items.Count)
            {
                throw new COMException($"Index {index} is out of range (1 to {Items.Count}).");
            }
            return Items[index - 1];
        }

        public IEnumerator<T> GetEnumerator()
        {
            // A copy, so callers may delete members while they walk the collection.
            return new List<T>(Items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class DocumentWindows : HostCollection<DocumentWindow>
    {
    }

    public class SlideShowWindows : HostCollection<SlideShowWindow>
    {
    }
}
