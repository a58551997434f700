/*
 * Wraps a List<T> so any integer index, negative or past the end, maps back into the list modulo
 * its length. The constructor and SetData keep the caller's list itself, so indexer writes reach
 * it until ApplyOffset rotates the items into a new list. The indexer and GetRange resolve
 * positions through _getIndex.
 */
using System;
using System.Collections.Generic;

namespace GlintPulilAnalyzerLib
{
    public class MyCircularList<T>
    {
        // lista privata che contiene i dati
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
        /// Rotates by index: positive moves the last index items to the front, so [a,b,c,d] with 1
        /// becomes [d,a,b,c]; negative moves the first items to the back, so -1 gives [b,c,d,a].
        /// Zero, a null list or |index| ≥ Count change nothing.
        /// </summary>
        public void ApplyOffset(int index)
        {
            // eseguo solo se supera lunghezza indice
            if ((data != null) && (data.Count > Math.Abs(index)))
            {
                List<T> temp = new List<T>();
                if (index > 0)
                {
                    for (int i = data.Count - index; i < data.Count; i++)
                        temp.Add(data[i]);

                    for (int i = 0; i < data.Count - index; i++)
                        temp.Add(data[i]);

                    data = temp;
                }// caso con index negativo
                if (index < 0)
                {
                    index = -index;
                    for (int i = index; i < data.Count; i++)
                        temp.Add(data[i]);

                    for (int i = 0; i < index; i++)
                        temp.Add(data[i]);

                    data = temp;
                }

            }
        }

        public T this[int index]
        {
            get
            {
                int indexLocal = _getIndex(index);
                return data[indexLocal];
            }
            set
            {
                int indexLocal = _getIndex(index);
                data[indexLocal] = value;
            }
        }

        /// <summary>
        /// Returns step items from start onward, wrapping: with Count 4, start 3 and step 3 it
        /// gives items 3, 0, 1.
        /// </summary>
        public T[] GetRange(int start, int step)
        {
            T[] values = new T[step];
            for (int i = 0; i < step; i++)
            {
                values[i] = this[start + i];
            }
            return values;
        }

        /// <summary>
        /// With Count 4, 5 maps to 1, -1 to 3, and -4 or 8 to 0. An empty list throws, from the
        /// modulo or from the indexer.
        /// </summary>
        internal int _getIndex(int index)
        {
            // resetta l'indice in uscita
            int indexOut = index;
            if (Math.Abs(index) == data.Count ||
                (Math.Abs(index) % data.Count) == 0)
            {
                indexOut = 0;
            }
            // caso gestione indice
            else if (index > (data.Count - 1))
            {
                indexOut = index % data.Count;
            }
            // caso con index negativo 
            else if (index < 0)
            {
                indexOut = data.Count - ((-1 * index) % data.Count);
            }

            return indexOut;
        }
    }
}
