using System;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Application helpers for General use.
    /// </summary>
    public abstract class MMIArray
    {

        /// <summary>
        /// Searches an entire one-dimensional Syste.Array for an element that 
        /// matches the conditions defined by the specified predicate, and 
        /// returns the zero-based index of the first occurrence within elements.
        /// </summary>
        /// 
        /// <param name="array"> Syste.Array to search.</param>
        /// <param name="match"> Predicate<T> that defines the conditions of the
        ///  element to search for.</param>
        /// 
        /// <returns> The zero-based index of the first occurrence of an element 
        /// that matches the conditions defined by match, if found menaings if 
        /// the Array contains one or more elements that match the conditions 
        /// defined by match; </returns>
        public static int FindIndex<T>(T[] array, System.Predicate<T> match)
        {
            // Start 0 searches the whole array; an empty array gives -1.
            return FindIndex<T>(array, 0, match);
        }

        /// <summary>
        /// Searches a range of elements in a one-dimensional Syste.Array for an 
        /// element that matches the conditions defined by the specified predicate,
        /// and returns the zero-based index of the first occurrence within the 
        /// range of elements.
        /// </summary>
        /// 
        /// <param name="array"> Syste.Array to search.</param>
        /// <param name="startIndex"> Start searching index.</param>
        /// <param name="match"> Predicate<T> that defines the conditions of the
        ///  element to search for.</param>
        /// 
        /// <returns> The zero-based index of the first occurrence of an element 
        /// that matches the conditions defined by match, if found menaings if 
        /// the Array contains one or more elements that match the conditions 
        /// defined by match; otherwise, -1.</returns>        
        public static int FindIndex<T>(T[] array, int startIndex, Predicate<T> match)
        {
            // The count reaches to the end of the array. startIndex equal to or above Length gives
            // -1 without reading; a negative one throws on the first read.
            return FindIndex<T>(array, startIndex, (array.Length - startIndex), match);
        }

        /// <summary>
        /// Searches a range of elements in a one-dimensional Syste.Array for an 
        /// element that matches the conditions defined by the specified predicate,
        /// and returns the zero-based index of the first occurrence within the 
        /// range of elements.
        /// </summary>
        /// <param name="array"> Syste.Array to search.</param>
        /// <param name="startIndex"> Start searching index.</param>
        /// <param name="count"> Searching range.</param>
        /// <param name="match"> Predicate<T> that defines the conditions of the
        /// element to search for.</param>
        /// <returns> The zero-based index of the first occurrence of an element 
        /// that matches the conditions defined by match, if found menaings if 
        /// the Array contains one or more elements that match the conditions 
        /// defined by match; otherwise, -1.</returns>
        public static int FindIndex<T>(T[] array, int startIndex, int count, Predicate<T> match)
        {
            // No bounds check. A range past the end throws IndexOutOfRangeException only when
            // reached, so an earlier match still returns. A count of 0 or less returns -1.
            for (int i = startIndex; i < (startIndex + count); i++)
            {
                // A null match throws only when at least one element is visited.
                if (match(array[i]))
                {
                    return i;
                }
            }

            return -1;            
        }

        /// <summary>
        /// Searches a range of elements in a one-dimensional Syste.Array, from 
        /// startIndex backwards to the beginning, for an element that 
        /// matches the conditions defined by the specified predicate, and 
        /// returns the zero-based index of the last occurrence within the range 
        /// of elements.
        /// </summary>
        /// 
        /// <param name="array"> Syste.Array to search.</param>
        /// <param name="startIndex"> Start searching index.</param>
        /// <param name="match"> Predicate<T> that defines the conditions of the
        ///  element to search for.</param>
        /// 
        /// <returns> The zero-based index of the last occurrence of an element 
        /// that matches the conditions defined by match, if found menaings if 
        /// the Array contains one or more elements that match the conditions 
        /// defined by match; otherwise, -1.</returns>
        public static int FindLastIndex<T>(T[] array, int startIndex, Predicate<T> match)
        {
            // The count of startIndex + 1 searches from startIndex down to 0, e.g. 4 checks 4, 3,
            // 2, 1, 0.
            return FindLastIndex<T>(array, startIndex, (startIndex + 1), match); 
        }

        /// <summary>
        /// Searches an entire one-dimensional Syste.Array for an element that 
        /// matches the conditions defined by the specified predicate, and 
        /// returns the zero-based index of the last occurrence within the 
        /// range of elements.
        /// </summary>
        /// 
        /// <param name="array"> Syste.Array to search.</param>
        /// <param name="match"> Predicate<T> that defines the conditions of the
        ///  element to search for.</param>
        /// 
        /// <returns> The zero-based index of the last occurrence of an element 
        /// that matches the conditions defined by match, if found menaings if 
        /// the Array contains one or more elements that match the conditions 
        /// defined by match; otherwise, -1.</returns>
        public static int FindLastIndex<T>(T[] array, Predicate<T> match)
        {
            // An empty array gives startIndex -1 and count 0, so the result is -1 without reading
            // the array.
            return FindLastIndex<T>(array, (array.Length-1), match);
        }

        /// <summary>
        /// Searches a range of elements in a one-dimensional Syste.Array for an 
        /// element that matches the conditions defined by the specified predicate,
        /// and returns the zero-based index of the last occurrence within the 
        /// range of elements.
        /// </summary>
        /// <param name="array"> Syste.Array to search.</param>
        /// <param name="startIndex"> Start searching index.</param>
        /// <param name="count"> Searching range.</param>
        /// <param name="match"> Predicate<T> that defines the conditions of the
        /// element to search for.</param>
        /// <returns> The zero-based index of the last occurrence of an element 
        /// that matches the conditions defined by match, if found menaings if 
        /// the Array contains one or more elements that match the conditions 
        /// defined by match; otherwise, -1.</returns>
        public static int FindLastIndex<T>(T[] array, int startIndex, int count,
                                           Predicate<T> match)
        {                        
            // Visits startIndex down to startIndex - count + 1, e.g. start 5 and count 3 check 5,
            // 4, 3. An index below 0 or at or above Length throws when reached.
            for (int i = startIndex; (i) > (startIndex - count); i--)
            {
                if (match(array[i]))
                {
                    return i;
                }
            }

            // Also returned when count is 0 or less.
            return -1;
        }         
    }
}
