// Stand-in for Unity Gaming Services core: initialisation completes at once.
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
        public string EnvironmentName;
    }

    public static class UnityServices
    {
        /// <summary>
        /// The options are ignored and the task is already complete; Unity's initialisation applies
        /// them and runs asynchronously.
        /// </summary>
        public static Task InitializeAsync(InitializationOptions options)
        {
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        public static Unity.Services.Core.InitializationOptions SetEnvironmentName(this Unity.Services.Core.InitializationOptions options, string environmentName)
        {
            options.EnvironmentName = environmentName;
            return options;
        }
    }
}
