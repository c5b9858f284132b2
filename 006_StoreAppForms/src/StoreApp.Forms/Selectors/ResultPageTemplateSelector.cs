/*
 * Chooses between the item and group templates for a results list, based on the item's category
 * type.
 */
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using Xamarin.Forms;

namespace StoreApp.Forms.Selectors
{
    public sealed class ResultPageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ItemsTemplate { get; set; }
        public DataTemplate GroupsTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object obj, BindableObject container)
        {
            if (!(obj is ItemDef group)) return null;
            // Only CategoryType.Item gets ItemsTemplate; every other category type falls through
            // to GroupsTemplate.
            return group.CategoryType == CategoryType.Item ? ItemsTemplate : GroupsTemplate;
        }
    }
}
