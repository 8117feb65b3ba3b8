/*
 * Navigation entry deserialized by Json.NET from the "SiteNavigations" and "Footers" arrays.
 * Fields typed as object receive whatever JSON shape the service sends, as tokens or primitive
 * values.
 */
using System.Collections.Generic;
using PelteTo.Utilities;

using Action = PelteTo.Models.Action;

namespace PelteTo.Models
{
    public class CategoryItem
    {
        public int NavItemId { get; set; }

        public int DisplayType { get; set; }

        public object Image { get; set; }

        public string Caption { get; set; }

        public Action Action { get; set; }

        public int ItemType { get; set; }

        public object FeaturedItemRefId { get; set; }

        public string Culture { get; set; }

        public int UserDisplayType { get; set; }

        public object EffectiveStartDate { get; set; }

        public object EffectiveEndDate { get; set; }

        public int DisplayOrder { get; set; }

        public object RestaurantId { get; set; }

        public string CssClass { get; set; }

        /// <summary>
        /// Nullable, so a JSON null here deserializes without error.
        /// </summary>
        public int? ParentCategoryId { get; set; }

        public int AllowedChannel { get; set; }

        public object SelectedLinkIdentifier { get; set; }

        public object GTMImpression { get; set; }

        /// <summary>
        /// Children are ChildItem, which nests its own ChildItems to any depth.
        /// </summary>
        public List<ChildItem> ChildItems { get; set; }

        public object DayPartFeaturedItems { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Computed from CssClass on every read and never stored, so it changes whenever CssClass
        /// is set.
        /// </summary>
        public string IconName { get { return Utility.GetIconName(CssClass); } }
    }
}
