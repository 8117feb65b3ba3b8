/*
 * Action target; object typing lets any JSON value fill each field.
 */
namespace PelteTo.Models
{
    public class ActionValue
    {
        public object ActionName { get; set; }

        public object ControllerName { get; set; }
    }
}
