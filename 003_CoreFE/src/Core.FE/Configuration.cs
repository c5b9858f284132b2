using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Core.FE
{
    public static class Configuration
    {
        /// <summary>
        /// The settings for JSON that the app stores on the device (read back by <see cref="Providers.StorageProvider"/>).
        /// </summary>
        [return: NotNull]
        public static JsonSerializerSettings GetJsonSerializerSettings() => new()
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };
    }
}
