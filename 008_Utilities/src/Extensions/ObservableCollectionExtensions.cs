using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Core.Extensions
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Copies the sequence into a new <see cref="ObservableCollection{T}"/>.
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);
    }
}
