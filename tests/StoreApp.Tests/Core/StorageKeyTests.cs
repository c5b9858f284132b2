/*
 * Checks how KeyManager composes storage keys and how StorageManager keeps stored values apart by
 * language. CreateKeyManager builds each KeyManager from NSubstitute fakes, so every test fixes
 * the culture, the application and tenant ids, the API path and the session user. The key tests
 * compare whole key strings. The storage test writes and reads through StorageManagers that share
 * one StorageProvider, so only the key can make two reads differ.
 */
using System.Globalization;
using System.Threading.Tasks;
using Core.FE.Managers;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Models;
using Core.FE.Providers;
using Core.FE.Utilities;
using NSubstitute;
using Xunit;

namespace StoreApp.Tests.Core
{
    // Stored data and cached answers are kept apart per app, user and language.
    public class StorageKeyTests
    {
        /// <summary>
        /// A null uid gives an anonymous session with a null token. apiPath goes to the server
        /// fake, which is also handed to the DictionarySerializer, so both see the same path.
        /// </summary>
        private static KeyManager CreateKeyManager(string language, string? uid = null, string? apiPath = null)
        {
            var culture = Substitute.For<ICultureManager>();
            culture.CurrentCulture.Returns(new CultureInfo(language));
            var application = Substitute.For<IApplicationManager>();
            application.Id.Returns("store");
            application.TenantId.Returns("ixvano");
            var server = Substitute.For<IServerManager>();
            server.ApiPath.Returns(apiPath);
            var session = Substitute.For<ISessionManager>();
            session.GetCurrentSession().Returns(new UserSession(uid, uid is null ? null : "token", "eg"));
            return new KeyManager(new DictionarySerializer(server), culture, application, server, session);
        }

        /// <summary>
        /// The rows show the key layout. It starts with the application Id and TenantId joined by
        /// an underscore, then "user" when there is no uid or the uid itself ("42"). Next comes the
        /// two-letter language, or "lang" when isMultiLang is false, as in the ar-EG row that gives
        /// ".../user/lang/custom/cart". It ends with "custom" and the name.
        /// </summary>
        [Theory]
        [InlineData("en-EG", null, true, "store_ixvano/user/en/custom/cart")]
        [InlineData("ar-EG", null, true, "store_ixvano/user/ar/custom/cart")]
        [InlineData("ar-EG", null, false, "store_ixvano/user/lang/custom/cart")]
        [InlineData("en-EG", "42", true, "store_ixvano/42/en/custom/cart")]
        public async Task Custom_keys_name_app_user_and_language(string language, string? uid, bool isMultiLang, string expected)
            => Assert.Equal(expected, await CreateKeyManager(language, uid).GenerateStorageKeyForCustom("cart", isMultiLang));

        /// <summary>
        /// With no parameter object the key ends in "/0". A non-null apiPath is inserted after the
        /// "api" segment, so "api" yields ".../en/api/api/Items/GetAll/0".
        /// </summary>
        [Theory]
        [InlineData("ar-EG", null, "store_ixvano/user/ar/api/Items/GetAll/0")]
        [InlineData("en-EG", "api", "store_ixvano/user/en/api/api/Items/GetAll/0")]
        public async Task Request_keys_name_the_api_call(string language, string? apiPath, string expected)
        {
            var keyManager = CreateKeyManager(language, apiPath: apiPath);

            Assert.Equal(expected, await keyManager.GenerateStorageKeyForRequest("Items", "GetAll"));
            // The same parameter values in a different property order must give one key, while a
            // different value must give another.
            Assert.Equal(await keyManager.GenerateStorageKeyForRequest("Items", "GetAll", new { Page = 1, Size = 2 }),
                await keyManager.GenerateStorageKeyForRequest("Items", "GetAll", new { Size = 2, Page = 1 }));
            Assert.NotEqual(await keyManager.GenerateStorageKeyForRequest("Items", "GetAll", new { Page = 1 }),
                await keyManager.GenerateStorageKeyForRequest("Items", "GetAll", new { Page = 2 }));
        }

        /// <summary>
        /// This test uses a real StorageProvider, built with its own application id, instead of a
        /// fake.
        /// </summary>
        [Fact]
        public async Task A_value_stored_per_language_is_read_back_only_in_that_language()
        {
            var application = Substitute.For<IApplicationManager>();
            application.Id.Returns("store-keys-test");
            var provider = new StorageProvider(application);
            // Each call makes a new StorageManager over the one shared provider, so a read finds a
            // value only if its key matches.
            StorageManager For(string language) => new(CreateKeyManager(language), provider);

            await For("en-EG").SetItemAsync("greeting", "hello");
            // isMultiLang: false puts "lang" in place of the language, so the ar-EG reader below
            // builds the same key and gets 7 back.
            await For("en-EG").SetItemAsync("shared", 7, isMultiLang: false);

            Assert.Equal("hello", await For("en-EG").GetItemAsync<string>("greeting"));
            // The en-EG key contains "en", so the ar-EG key differs and the read yields null.
            Assert.Null(await For("ar-EG").GetItemAsync<string>("greeting"));
            Assert.Equal(7, await For("ar-EG").GetItemAsync<int>("shared", isMultiLang: false));
        }
    }
}
