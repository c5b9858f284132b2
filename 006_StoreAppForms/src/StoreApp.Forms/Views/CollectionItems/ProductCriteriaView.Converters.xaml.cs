/*
 * Loads this view's XAML at runtime and supplies static accessors that read the header title, the
 * items or the section itself from a SectionDto.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PrinoTec.Shared.Models.OnlineStore;
using Core.FE.XAM.Prism.Pages.Reactive;
using Types = PrinoTec.Shared.Models.Inventory.OnlineStore;

namespace StoreApp.Forms.Views.CollectionItems
{
    public sealed partial class ProductCriteriaView : ReactiveContentView<SectionDto>
    {
        #region Initialize/dispose

        void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(ProductCriteriaView));  // from XAML
        }
        #endregion

        #region Converters

        /// <summary>
        /// On a null section, default yields (null, false), so IsSet tells a missing section apart
        /// from a null title; GetItems follows the same rule.
        /// </summary>
        static (string? Value, bool IsSet) GetHeaderTitle(SectionDto? a) => a != null ? (a.HeaderTitle, true) : default;
        static object? GetSource(SectionDto? a) => a;
        /// <summary>
        /// Unlike the other tuple accessors, IsSet is true here even when the section is null.
        /// </summary>
        static (SectionDto? Value, bool IsSet) GetSourceValue(SectionDto? a) => (a, true);
        static (Types.ItemDef[]? Value, bool IsSet) GetItems(SectionDto? a) => a != null ? (a.Items, true) : default;
        static object? GetSourceObject(SectionDto? a) => a;

        #endregion

        sealed class BindingScope
        {
            internal object[]? parentValues;
            internal ProductCriteriaView? root;
        }
    }
}
