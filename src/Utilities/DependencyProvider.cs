/*
 * Lazily created single instance that hands out one shared IGetMenuManager. The first read of
 * GetMenuManager builds a GetMenuManager over a new DataService, and later reads return that same
 * object.
 */
using PelteTo.DAL;
using PelteTo.Manager;
using PelteTo.Manager.Interfaces;

namespace PelteTo.Utilities
{
    public class DependencyProvider
    {
        #region Data Members
        private static DependencyProvider instance;       

        private IGetMenuManager getMenuManager;
        #endregion

        #region Properties
        public static DependencyProvider Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DependencyProvider();
                }
                return instance;
            }
        }

        public IGetMenuManager GetMenuManager
        {
            get
            {
                if (getMenuManager == null)
                {
                    getMenuManager = new GetMenuManager(new DataService());
                }

                return getMenuManager;
            }

            // Assigning another implementation replaces the cached one; assigning null makes the
            // next read build the default again.
            set
            {
                getMenuManager = value;
            }
        }

        #endregion
    }
}
