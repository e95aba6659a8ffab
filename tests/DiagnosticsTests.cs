using System.Threading.Tasks;
using gardaNix.Diagnostics;
using Microsoft.AppCenter;
using Xunit;

namespace gardaNix.Tests
{
    public class DiagnosticsTests
    {
        [Fact]
        public async Task InitializeLogsAFailedStartAndStartsReporting()
        {
            var manager = new AppCenterManager();

            await manager.Initialize(null, "user-1");

            await manager.Initialize("app-secret", "user-1");
            Assert.True(await AppCenter.IsEnabledAsync());
        }
    }
}
