using System.Threading.Tasks;
using PelteTo.DAL;
using PelteTo.Manager;
using Xunit;

namespace PelteTo.Tests
{
    public class MenuManagerTests
    {
        [Fact]
        public void ReadsTheMenuFromFootersAndGivesNullForBadOrMissingData()
        {
            var manager = new GetMenuManager(new DataService());
            var menu = manager.GetMenuList("{\"Footers\":[{\"Caption\":\"Menu\",\"CssClass\":\"a menu\",\"ChildItems\":[{\"Caption\":\"Drinks\",\"ParentCategoryId\":1}]}]}");

            Assert.Equal("Menu", menu[0].Caption);
            Assert.Equal("menu", menu[0].IconName);
            Assert.Equal("Drinks", menu[0].ChildItems[0].Caption);
            Assert.Null(manager.GetMenuList("{\"SiteNavigations\":[]}"));
            Assert.Null(manager.GetMenuList("not json"));
        }

        [Fact]
        public async Task ServiceFailureGivesNoData()
        {
            var manager = new GetMenuManager(new DataService());
            Constants.ServiceBaseUrl = "http://127.0.0.1:9/api/MobileApp/AppMenu";

            Assert.Null(await manager.GetDataFromService());
        }
    }
}
