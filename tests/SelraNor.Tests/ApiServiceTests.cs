/*
 * Tests the agency and cloud API services against a local HTTP listener that config.ini points
 * both at. Each test creates a StubServer first, which picks a free port, writes config.ini and
 * answers every request with one fixed status and body while keeping the last request's body and
 * headers. The service is then built and called inside the using block. Each test checks what the
 * call returned or threw, and what the listener received.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SelraNor.Helpers;
using SelraNor.Models;
using SelraNor.Models.ApiCloudModels.Request;
using SelraNor.Services.Impl;
using Xunit;

namespace SelraNor.Tests
{
    /// <summary>
    /// An HTTP listener on a free local port that answers every request with one status and body,
    /// and keeps the last request. Its address goes into config.ini as [API] Url and [Cloud] Url.
    /// </summary>
    sealed class StubServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public string Body;
        public WebHeaderCollection Headers;

        public StubServer(int status, string reply)
        {
            // Binding to port 0 lets the operating system choose a free port, and stopping the
            // probe releases it so HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener requires the prefix to end with a slash.
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            // Both [API] and [Cloud] point at the same port under /api/. The token written here is
            // the value the FetchUser test expects in the AgencyToken header.
            TestConfig.Write($"[Environment]\nDebug=false\n[API]\nUrl=http://localhost:{port}/api/\nToken=agency-token\n[Cloud]\nUrl=http://localhost:{port}/api/\n");
            // Each pass serves one request and overwrites Body and Headers, so they only ever hold
            // the most recent request. Dispose closes the listener, which ends the loop.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    // Body and Headers are set before the response is closed, so they are already
                    // in place when the service's awaited call returns.
                    Body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    Headers = (WebHeaderCollection)context.Request.Headers;
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    // The status code is set before the first write, because the headers go out
                    // with that write.
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => listener.Close();
    }

    public class ApiServiceTests
    {
        [Fact]
        public async Task FetchUserGivesTheUsersAndSendsTheAgencyToken()
        {
            // A success reply carries the users as an array under data.
            using (var server = new StubServer(200, "{\"success\":true,\"data\":[{\"Id\":3,\"Username\":\"an\"}]}"))
            {
                var users = await new ApiService().FetchUser();

                Assert.Equal("an", Assert.Single(users).Username);
                // The header value comes from [API] Token in config.ini.
                Assert.Equal("agency-token", server.Headers["AgencyToken"]);
            }
        }

        /// <summary>
        /// Either a success flag of false with a 200 status, or a 500 status even when the flag is
        /// true, makes FetchUser give null.
        /// </summary>
        [Theory]
        [InlineData(200, "{\"success\":false,\"data\":[]}")]
        [InlineData(500, "{\"success\":true,\"data\":[]}")]
        public async Task FetchUserGivesNullWhenTheServiceRefuses(int status, string reply)
        {
            using (new StubServer(status, reply))
            {
                Assert.Null(await new ApiService().FetchUser());
            }
        }

        [Fact]
        public async Task SyncUserSendsTheUsersUnderDataWithFormattedDatesAndTheStoredPassword()
        {
            using (var server = new StubServer(200, "{\"success\":true,\"data\":{\"success_items\":[{\"Id\":5}],\"fail_items\":[]}}"))
            {
                // Password already holds the encoded form, and the test expects it to be sent
                // unchanged. UpdateAt has an afternoon hour, which shows that the sent time uses a
                // 24-hour clock.
                var user = new User
                {
                    Id = 5, UserName = "an", Password = EncryptionHelper.Encrypt("mk"),
                    BirthDate = new DateTime(2000, 1, 2), CreateAt = new DateTime(2024, 3, 4, 5, 6, 7),
                    UpdateAt = new DateTime(2024, 3, 4, 15, 16, 17),
                };

                var reply = await new ApiService().SyncUser(new[] { user });

                // The request body wraps the users in an array under data.
                var sent = (JObject)JObject.Parse(server.Body)["data"][0];
                Assert.Equal(user.Password, (string)sent["Password"]);
                // BirthDate is sent as a date only, while UpdateAt keeps its time. An unset
                // DeletedAt is sent as an empty string.
                Assert.Equal("2000-01-02", (string)sent["BirthDate"]);
                Assert.Equal("2024-03-04 15:16:17", (string)sent["UpdateAt"]);
                Assert.Equal("", (string)sent["DeletedAt"]);
                Assert.Equal(5, Assert.Single(reply.data.success_items).Id);
            }
        }
    }

    public class CloudApiServiceTests
    {
        /// <summary>The cloud service, pointed by config.ini [Cloud] Url at the stub.</summary>
        static CloudApiService Cloud() => new CloudApiService();

        [Fact]
        public async Task RegisterThrowsTheMessageTheFormShowsOnARefusal()
        {
            // On a 400 reply, the thrown message is the status name and the raw reply body,
            // wrapped in two fixed prefixes.
            using (new StubServer(400, "{\"message\":\"Email đã tồn tại\"}"))
            {
                var ex = await Assert.ThrowsAsync<Exception>(() => Cloud().RegisterAsync(new ApiUserCloudRequestModel()));

                Assert.Equal("Không thể kết nối tới server: Lỗi API: BadRequest - {\"message\":\"Email đã tồn tại\"}", ex.Message);
            }
        }

        [Fact]
        public async Task CreateCyberCarriesTheBearerTokenAndGivesTheStatusCode()
        {
            using (var server = new StubServer(201, "{}"))
            {
                // A 201 reply comes back as HttpStatusCode.Created, and the token is sent with the
                // Bearer scheme.
                var reply = await Cloud().CreateCyberAsync(new ApiCyberRequestModel(), "tok");

                Assert.Equal(HttpStatusCode.Created, reply.StatusCode);
                Assert.Equal("Bearer tok", server.Headers["Authorization"]);
            }
        }

        // The province and ward lookups go through the same client, to a fixed outside address;
        // the block list request shows what that client sends after a registration.
        [Fact]
        public async Task TheBearerTokenStaysOffTheInstancesLaterRequests()
        {
            using (var server = new StubServer(201, "{}"))
            {
                var cloud = Cloud();
                await cloud.CreateCyberAsync(new ApiCyberRequestModel(), "tok");
                // This later call on the same instance is expected to carry no Authorization
                // header.
                await cloud.GetAppBlocksAsync();

                Assert.Null(server.Headers["Authorization"]);
            }
        }

        [Fact]
        public async Task AppBlocksAreEmptyWhenTheCloudAnswersSuccessFalse()
        {
            using (new StubServer(200, "{\"success\":false,\"data\":[{\"Name\":\"game.exe\"}]}"))
            {
                // When success is false, the data list is ignored and the result is empty rather
                // than null.
                Assert.Empty(await Cloud().GetAppBlocksAsync());
            }
        }
    }
}
