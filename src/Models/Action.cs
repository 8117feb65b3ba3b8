/*
 * Action attached to a navigation item: a numeric type plus its target.
 */
namespace PelteTo.Models
{
    public class Action
    {
        public int ActionType { get; set; }

        public ActionValue ActionValue { get; set; }
    }
}
