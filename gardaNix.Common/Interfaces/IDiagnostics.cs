using System.Threading.Tasks;

namespace gardaNix.Common.Interfaces.IDiagnostics
{
    public interface IAppCenterManager
    {
        Task Initialize(string secret, string userId);
    }
}
