/*
 * Platform contract with a single RateApp action that takes and returns nothing.
 */
namespace PelteTo.Manager.Interfaces
{
    public interface IAppRating
    {
        void RateApp();
    }
}
