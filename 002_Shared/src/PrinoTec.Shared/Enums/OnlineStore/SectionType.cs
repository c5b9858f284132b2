/*
 * Section kinds numbered 1 to 6, each tagged with a Description attribute whose text can be read
 * by reflection as a display label.
 */
using System.ComponentModel;

namespace PrinoTec.Shared.Enums.OnlineStore
{
    public enum SectionType
    {
        [Description("Product Criteria")]
        ProductCriteria = 1,

        [Description("Categories")]
        Categories = 2,

        [Description("Banner")]
        Banner = 3,

        [Description("Fixed Category")]
        FixedCategory = 4,

        [Description("Image")]
        Image = 5,
        [Description("Products Side Menu")]
        ProductsSideMenu = 6,
    }
}
