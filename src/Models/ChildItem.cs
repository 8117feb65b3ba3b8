/*
 * Nested navigation entry with nearly the same fields as CategoryItem but without IconName.
 */
using System.Collections.Generic;
using Action = PelteTo.Models.Action;

namespace PelteTo.Models
{
    public class ChildItem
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

        /// <summary>
        /// Typed object here, unlike the string CssClass on CategoryItem.
        /// </summary>
        public object CssClass { get; set; }

        /// <summary>
        /// Non-nullable int, unlike CategoryItem, so the JSON must supply a number for it.
        /// </summary>
        public int ParentCategoryId { get; set; }

        public int AllowedChannel { get; set; }

        public object SelectedLinkIdentifier { get; set; }

        public object GTMImpression { get; set; }

        /// <summary>
        /// Self-referencing list, so children can hold further children.
        /// </summary>
        public List<ChildItem> ChildItems { get; set; }

        public object DayPartFeaturedItems { get; set; }

        public bool IsSelected { get; set; }
    }
}
