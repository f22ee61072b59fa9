using System.Threading.Tasks;

namespace lk.DependencyServices
{
    /// <summary>Opens another app, or its store page when it is not installed.</summary>
    public interface IAppHandler
    {
        Task<bool> LaunchApp(string packageName, string storeName);
    }
}
