/*
 * Picks the data template for a home-page section from its section type: banner, product criteria
 * or categories. The templates are properties, typically assigned in XAML, and each is returned as
 * set, even if left null.
 */
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using System;
using Xamarin.Forms;

namespace StoreApp.Forms.Selectors
{
    public sealed class HomePageSectionsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BannerTemplate { get; set; }
        public DataTemplate ProductCriteriaTemplate { get; set; }
        public DataTemplate CategoriesTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is SectionDto section)
            {
                // A section type outside the three listed yields null, as does any item that is
                // not a SectionDto.
                return section.Type switch
                {
                    SectionType.Banner => BannerTemplate,
                    SectionType.ProductCriteria => ProductCriteriaTemplate,
                    SectionType.Categories => CategoriesTemplate,
                    _ => null
                };
            }

            return null;
        }
    }
}
