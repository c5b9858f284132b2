/*
 * Pairs a filter name with its filters, so a grouped list can show the name as a header and
 * enumerate the filters beneath it.
 */
using PrinoTec.Shared.Models;
using System.Collections;
using System.Collections.Generic;

namespace StoreApp.Forms.Models
{
    public sealed class FilterGroup : IEnumerable<FilterDto>
    {
        private readonly IEnumerable<FilterDto> _filters;

        public string FilterName { get; }

        internal FilterGroup(string filterName, IEnumerable<FilterDto> filters)
        {
            // Copying into a new list makes a lazy query run once and keeps later changes to the
            // caller's collection out of the group; a null sequence throws here.
            this._filters = new List<FilterDto>(filters);
            this.FilterName = filterName;
        }



        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        public IEnumerator<FilterDto> GetEnumerator()
        {
            return _filters.GetEnumerator();
        }
    }
}
