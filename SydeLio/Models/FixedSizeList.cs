/*
 * Keeps at most Size items in insertion order and drops the oldest when full. Add enforces the
 * limit. Put overwrites in place or falls back to Add. FillEmpty pre-populates the list with new
 * instances of T. GetEnumerator lets foreach walk the items.
 */
using System.Collections;
using System.Collections.Generic;

namespace SydeLio.Models
{
    /// <summary>
    /// Class for list with max size allowed
    /// When trying to add an item of size max it will remove the oldest item
    /// </summary>
    public class FixedSizeList<T>
    {
        readonly List<T> FixedList = new List<T>();

        public int Size { get; private set; }

        public FixedSizeList(int size)
        {
            Size = size;
        }

        public FixedSizeList(int size, bool isEmptyFill) : this(size) 
        { 
            if(isEmptyFill)
            {
                FillEmpty();
            }
        }

        public void FillEmpty()
        {
            for(int i=0; i < Size; i++)
            {
                Add((T)System.Activator.CreateInstance(typeof(T)));
            }
        }

        public void Add(T item)
        {
            // Evicts from the front until there is room, e.g. Size 3 holding [a,b,c] becomes
            // [b,c,d] after Add(d); Size is expected to be at least 1.
            while (FixedList.Count >= Size)
            {
                FixedList.RemoveAt(0);
            }
            FixedList.Add(item);
        }

        public void Put(T item, int index)
        {
            // An index outside the current items appends instead, which may evict the oldest.
            if(index < 0 || index >= FixedList.Count)
            {
                Add(item);
            }
            else
            {
                FixedList[index] = item;
            }

        }

        public IEnumerator<T> GetEnumerator()
        {
            return FixedList.GetEnumerator();
        }
        
    
    }
}
