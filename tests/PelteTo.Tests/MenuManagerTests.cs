/*
 * Calls GetMenuManager in process, with no device: menu text with no entries, or text that is not
 * JSON, gives null, and a service address where nothing answers also gives null.
 */
using System.Threading.Tasks;
using PelteTo.DAL;
using PelteTo.Manager;
using Xunit;

namespace PelteTo.Tests
{
    public class MenuManagerTests
    {
        [Fact]
        public void BadOrMissingMenuDataGivesNull()
        {
            var manager = new GetMenuManager(new DataService());
            Assert.Null(manager.GetMenuList("{\"SiteNavigations\":[]}"));
            Assert.Null(manager.GetMenuList("not json"));
        }

        [Fact]
        public async Task ServiceFailureGivesNoData()
        {
            var manager = new GetMenuManager(new DataService());
            var serviceBaseUrl = Constants.ServiceBaseUrl;
            // Nothing is expected to answer on loopback port 9. The address is restored in finally
            // because Constants is static and shared with the other tests.
            Constants.ServiceBaseUrl = "http://127.0.0.1:9/api/MobileApp/AppMenu";
            try
            {
                Assert.Null(await manager.GetDataFromService());
            }
            finally
            {
                Constants.ServiceBaseUrl = serviceBaseUrl;
            }
        }
    }
}
