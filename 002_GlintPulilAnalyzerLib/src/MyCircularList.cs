/*
 * A list wrapper whose indexer wraps any integer index onto the stored list and whose ApplyOffset
 * rotates the contents. SetData keeps the caller's list object itself, so writes through the
 * indexer change that list until ApplyOffset replaces it with a new, rotated list.
 */
using System;
using System.Collections.Generic;

namespace GlintPulilAnalyzerLib
{
    public class MyCircularList<T>
    {
        private List<T> data = new List<T>();

        public MyCircularList(List<T> array)
        {
            SetData(array);
        }

        public void SetData(List<T> array)
        {
            data = array;
        }

        /// <summary>
        /// Only offsets smaller in size than Count rotate the data. Over A,B,C,D,E, an offset of 2
        /// gives D,E,A,B,C and -2 gives C,D,E,A,B, while 0 or a larger offset leaves the data
        /// unchanged.
        /// </summary>
        public void ApplyOffset(int index)
        {
            if(data != null && data.Count > Math.Abs(index))
            {
                List<T> applied = new List<T>();

                if(index > 0)
                {
                    for (int i = data.Count - index; i < data.Count; i++)
                    {
                        applied.Add(data[i]);
                    }

                    for (int i = 0; i < data.Count - index; i++)
                    {
                        applied.Add(data[i]);
                    }

                    data = applied;
                }

                if(index < 0)
                {
                    index = -index;
                    for (int i = index; i < data.Count; i++)
                    {
                        applied.Add(data[i]);
                    }

                    for (int i = 0; i < index; i++)
                    {
                        applied.Add(data[i]);
                    }

                    data = applied;
                }
            }
        }

        public T this[int index]
        {
            get
            {
                int i = _getIndex(index);

                return data[i];
            }
            set
            {
                int i = _getIndex(index);

                data[i] = value;
            }
        }

        /// <summary>
        /// Reads step items from start, wrapping around the end. For example, start 4 and step 3
        /// over five items read indices 4, 0 and 1.
        /// </summary>
        public T[] GetRange(int start, int step)
        {
            T[] range = new T[step];

            for (int i = 0; i < step; i++)
            {
                range[i] = this[start + i];
            }

            return range;
        }

        internal int _getIndex(int index)
        {
            int i = index;
            int count = data.Count;

            // Index 0 and every multiple of Count map to 0. With Count 5, index 7 maps to 2 and
            // index -2 maps to 5 - 2 = 3.
            if (Math.Abs(index) == count || Math.Abs(index) % data.Count == 0)
            {
                i = 0;
            }
            else
            if (index > data.Count - 1)
            {
                i = index % count;
            }
            else
            if (index < 0)
            {
                i = data.Count - (-1 * index % count);
            }

            return i;
        }
    }
}
