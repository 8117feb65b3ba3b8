using System.Collections.Generic;
using System.Threading.Tasks;
using PelteTo.Models;

namespace PelteTo.Manager.Interfaces
{
    public interface IGetMenuManager
    {
        List<CategoryItem> GetMenuList(string content);
        List<CategoryItem> GetHeaders(string content);
        Task<string> GetDataFromService();
        Task SendTokenDataToService(string token);

        Task<bool> LoginWithFB(string content);
    }
}
