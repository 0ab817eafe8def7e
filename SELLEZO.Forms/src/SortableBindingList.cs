/*
 * Sorts the underlying list in place when a bound control asks to sort by a property, and
 * remembers the property and direction for the sort queries. It then raises a Reset so the bound
 * view reloads every row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SELLEZO.Forms
{
    /// <summary>
    /// 並べ替え可能なBindingList
    /// A DataGridView bound to it sorts by the clicked column's property.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool isSorted;
        private PropertyDescriptor sortProperty;
        private ListSortDirection sortDirection;

        protected override bool SupportsSortingCore => true;
        protected override bool IsSortedCore => isSorted;
        protected override PropertyDescriptor SortPropertyCore => sortProperty;
        protected override ListSortDirection SortDirectionCore => sortDirection;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // BindingList's default constructor wraps a List<T>, which is what lets List.Sort
            // reorder the items in place.
            var items = (List<T>)Items;
            int sign = direction == ListSortDirection.Ascending ? 1 : -1;
            // The sign flips the comparison for Descending. List.Sort is not stable, so rows with
            // equal keys may change order.
            items.Sort((a, b) => sign * Compare(prop.GetValue(a), prop.GetValue(b)));
            sortProperty = prop;
            sortDirection = direction;
            isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        private static int Compare(object x, object y)
        {
            if (x == null || y == null)
            {
                // Nulls sort first: null against a value gives 0 - 1 = -1, and two nulls give 0.
                return (x == null ? 0 : 1) - (y == null ? 0 : 1);
            }
            var comparable = x as IComparable;
            // CompareTo is used only for values of the same type. An int 3 against a long 3 falls
            // back to an ordinal string comparison, in which "10" sorts before "9".
            if (comparable != null && x.GetType() == y.GetType())
            {
                return comparable.CompareTo(y);
            }
            return string.CompareOrdinal(x.ToString(), y.ToString());
        }
    }
}
