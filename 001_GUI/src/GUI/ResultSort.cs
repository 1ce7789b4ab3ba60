using Parser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace GUI
{
    /// <summary>
    /// Sorts playlist rows by their Length values. The shorter value comes first, and CompareTo
    /// decides between values of equal size.
    /// </summary>
    class ResultSort : IComparer
    {
        private ListSortDirection direction;

        public ResultSort(ListSortDirection direction)
        {
            this.direction = direction;
        }

        public int Compare(object x, object y)
        {
            // Items that are not OptionalVideo throw InvalidCastException.
            var v1 = (PlaylistScreen.OptionalVideo)x;
            var v2 = (PlaylistScreen.OptionalVideo)y;

            int result = 0;

            // For text durations, "9:59" sorts before "10:00" because it has fewer characters.
            if (v1.Length.Length != v2.Length.Length)
            {
                result = v1.Length.Length - v2.Length.Length;
            }
            else
            {
                result = v1.Length.CompareTo(v2.Length);
            }

            if (this.direction == ListSortDirection.Ascending)
            {
                return result;
            }
            // Descending order negates the result.
            return -result;
        }
    }
}
