/*
 * Pairs a filter name with bare filter records, so a grouped list can show the name as a header
 * and enumerate the records beneath it.
 */
using PrinoTec.Shared.Models;
using System.Collections;
using System.Collections.Generic;

namespace StoreApp.Forms.Models
{
    public sealed class FilterGroupBare : IEnumerable<FilterDtoBare>
    {
        private readonly IEnumerable<FilterDtoBare> _filters;

        public string FilterName { get; }

        internal FilterGroupBare(string filterName, IEnumerable<FilterDtoBare> filters)
        {
            // The caller's sequence is stored as is, so a lazy query runs again on each
            // enumeration and changes to its backing collection show through.
            this._filters = filters;
            this.FilterName = filterName;
        }



        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        public IEnumerator<FilterDtoBare> GetEnumerator()
        {
            return _filters.GetEnumerator();
        }
    }
}
