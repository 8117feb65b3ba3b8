/*
 * Contract for menu loading, push token registration and Facebook sign-in; DependencyProvider
 * hands out GetMenuManager as its default implementation.
 */
using PelteTo.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelteTo.Manager.Interfaces
{
    public interface IGetMenuManager
    {
        List<CategoryItem> GetHeaders(string content);

        List<CategoryItem> GetMenuList(string content);

        Task<string> GetDataFromService();

        Task SendTokenDataToService(string token);

        Task<bool> LoginWithFB(string data);
    }
}
