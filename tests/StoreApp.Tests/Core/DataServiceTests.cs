/*
 * Checks how the data service builds requests under each case strategy of the server manager: both
 * the JSON and the query string serializer read that strategy, and a substituted network manager
 * records each request's method, URL and body instead of sending it. Each theory case calls a GET
 * with parameters, a GET without them and a POST, then compares the three records in call order.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Enums;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Services;
using Core.FE.Utilities;
using NSubstitute;
using Xunit;

namespace StoreApp.Tests.Core
{
    // The request URL, query string and JSON body that every API call is built with, per server case strategy.
    public class DataServiceTests
    {
        [Theory]
        [InlineData(CaseStrategy.Keep, "PageSize=2&SearchText=a+b", "{\"PageSize\":2,\"SearchText\":\"a b\"}")]
        [InlineData(CaseStrategy.CamelCase, "pageSize=2&searchText=a+b", "{\"pageSize\":2,\"searchText\":\"a b\"}")]
        [InlineData(CaseStrategy.PascalCase, "PageSize=2&SearchText=a+b", "{\"PageSize\":2,\"SearchText\":\"a b\"}")]
        [InlineData(CaseStrategy.SnakeCase, "page_size=2&search_text=a+b", "{\"page_size\":2,\"search_text\":\"a b\"}")]
        [InlineData(CaseStrategy.KebabCase, "page-size=2&search-text=a+b", "{\"page-size\":2,\"search-text\":\"a b\"}")]
        public async Task Requests_follow_the_case_strategy(CaseStrategy caseStrategy, string query, string body)
        {
            var serverManager = Substitute.For<IServerManager>();
            serverManager.CaseStrategy.Returns(caseStrategy);
            var sent = new System.Collections.Generic.List<(string Method, string Url, string Body)>();
            var network = Substitute.For<INetworkManager>();
            network.Send<object>(Arg.Any<HttpRequestMessage>(), Arg.Any<CancellationToken>()).Returns(call =>
            {
                var request = call.Arg<HttpRequestMessage>();
                // GET requests carry no content, so their recorded body is null.
                sent.Add((request.Method.Method, request.RequestUri!.OriginalString, request.Content?.ReadAsStringAsync().Result));
                return (new HttpResponseMessage(HttpStatusCode.OK), (object)null!);
            });
            var dataService = new DataService(Substitute.For<IApplicationManager>(), new JsonSerializer(serverManager),
                new QueryStringSerializer(serverManager), Substitute.For<IKeyManager>(), Substitute.For<IStorageManager>(), network);
            // Under SnakeCase, for example, PageSize becomes page_size in both the query and the
            // body, and the space in "a b" is written as + in the query only.
            var parameters = new { PageSize = 2, SearchText = "a b" };

            await dataService.Get<object>("Items", "GetAll", parameters);
            // Without parameters the URL gets no query string.
            await dataService.Get<object>("Items", "GetAll");
            // A POST sends its parameters as a JSON body and leaves the URL without a query.
            await dataService.Post<object>("Items", "Save", parameters);

            Assert.Equal(("GET", $"Items/GetAll?{query}", null), sent[0]);
            Assert.Equal(("GET", "Items/GetAll", null), sent[1]);
            Assert.Equal(("POST", "Items/Save", body), sent[2]);
        }
    }
}
