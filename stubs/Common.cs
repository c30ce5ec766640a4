// Stand-in for the Sellerix framework's shared helpers (Sellerix.Common, Sellerix.Configuration).
namespace Sellerix.Common
{
    public static class CustomDate
    {
        /// <summary>Unix time in seconds, as the int that Created and Updated hold.</summary>
        public static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}

namespace Sellerix.Configuration
{
    public static class ConfigurationVariables
    {
        public const string ConfigurationProviderTypeValue = "Json";
    }
}
