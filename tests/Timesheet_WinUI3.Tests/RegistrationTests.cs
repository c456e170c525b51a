/*
 * Covers registration helpers: email validation, reading the company name from CSV content, and
 * city/state lookup by zip code. ZipServicesProxy is a class fixture that becomes the default
 * HttpClient proxy. It records every request URL and answers from a table that each zip test fills
 * in. The lookup tests set different status and body combinations for the three services to test
 * which answer wins and when the service falls back to the next one.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Timesheet_WinUI3.Tests
{
    public class EmailTests
    {
        [Theory]
        [InlineData("office@acme.example", true)]
        [InlineData("", false)]
        [InlineData("office.acme.example", false)]
        [InlineData("office@", false)]
        [InlineData("Office <office@acme.example>", false)]
        public void CompanyEmailIsChecked(string email, bool valid)
        {
            Assert.Equal(valid, EmailValidator.IsValidEmail(email));
        }
    }

    public class CompanyInformationTests
    {
        [Fact]
        public void CompanyNameHoldingACommaComesBackWhole()
        {
            // The name field is quoted, holds a comma, and escapes inner quotes by doubling them,
            // so a naive split on commas would cut it.
            string ci = "CompanyName,CompanyAddress,CompanyEmail,RegisterDate\n" +
                        "\"Acme, \"\"Best\"\" Inc.\",\"1 Main St, Suite 5\",office@acme.example,12/14/2026 9:00:00 AM\n";

            Assert.Equal("Acme, \"Best\" Inc.", GetCompanyName.CompanyNameFromContent(ci));
        }
    }

    /// <summary>
    /// A proxy on 127.0.0.1 that answers each zip-code service's plain http request as the
    /// service would, from the answers a test sets.
    /// </summary>
    public sealed class ZipServicesProxy
    {
        public readonly ConcurrentDictionary<string, (int Status, string Json)> Answers = new();
        public readonly ConcurrentQueue<string> Requests = new();

        public ZipServicesProxy()
        {
            // Port 0 lets the system choose a free port. The chosen port is then read from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Local addresses, such as the storage stand-in's, bypass it.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, true);
            // Serves one connection at a time in a background loop for the life of the process.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    using TcpClient client = await listener.AcceptTcpClientAsync();
                    NetworkStream stream = client.GetStream();
                    var head = new StringBuilder();
                    var buffer = new byte[4096];
                    int read = 1;
                    // Reads only until the blank line that ends the headers. Any request body is
                    // ignored.
                    while (read > 0 && !head.ToString().Contains("\r\n\r\n"))
                    {
                        read = await stream.ReadAsync(buffer);
                        head.Append(Encoding.ASCII.GetString(buffer, 0, read));
                    }
                    // If the client closed the connection before the headers were complete, there
                    // is nothing to answer.
                    if (read == 0)
                    {
                        continue;
                    }
                    string url = head.ToString().Split(' ')[1];
                    Requests.Enqueue(url);
                    (int status, string json) = (404, "{}");
                    // Any key that is a substring of the URL matches, and the last match found
                    // wins. With no match, the answer is 404 with "{}".
                    foreach (var answer in Answers)
                    {
                        if (url.Contains(answer.Key))
                        {
                            (status, json) = answer.Value;
                        }
                    }
                    byte[] body = Encoding.UTF8.GetBytes(json);
                    // Content-Length plus Connection: close lets the client know where the body
                    // ends. The using declaration then closes the socket.
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(
                        $"HTTP/1.1 {status} X\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
                    await stream.WriteAsync(body);
                }
            });
        }
    }

    public class ZipCodeLookupTests : IClassFixture<ZipServicesProxy>
    {
        private const string Zippopotam = "{\"post code\": \"90210\", \"country\": \"United States\", \"places\": [{\"place name\": \"Beverly Hills\", \"longitude\": \"-118.4065\", \"state\": \"California\", \"state abbreviation\": \"CA\", \"latitude\": \"34.0901\"}]}";
        private const string GeoNames = "{\"postalcodes\": [{\"adminCode1\": \"CA\", \"adminName1\": \"California\", \"placeName\": \"Beverly Hills\", \"postalcode\": \"90210\", \"countryCode\": \"US\"}]}";
        private const string PositionStack = "{\"data\": [{\"label\": \"90210, Beverly Hills, CA, USA\", \"locality\": \"Beverly Hills\", \"region\": \"California\", \"postal_code\": \"90210\"}]}";
        private readonly ZipServicesProxy proxy;

        public ZipCodeLookupTests(ZipServicesProxy proxy)
        {
            this.proxy = proxy;
            // The fixture is shared by every test in the class, so each new test instance clears
            // the answers and requests left by earlier tests.
            proxy.Answers.Clear();
            proxy.Requests.Clear();
        }

        /// <summary>
        /// Each row gives status and body for Zippopotam, GeoNames and PositionStack, then the
        /// expected city and state. Row three: Zippopotam 404, GeoNames 200 with an empty
        /// postalcodes list, so PositionStack's answer is used. In the last row every service
        /// fails, so the result is null.
        /// </summary>
        public static IEnumerable<object[]> Answers => new[]
        {
            new object[] { 200, Zippopotam, 500, "{}", 500, "{}", "Beverly Hills", "California" },
            new object[] { 404, "{}", 200, GeoNames, 500, "{}", "Beverly Hills", "California" },
            new object[] { 404, "{}", 200, "{\"postalcodes\": []}", 200, PositionStack, "Beverly Hills", "California" },
            new object[] { 404, "{}", 401, "{}", 500, "{}", null, null },
        };

        [Theory]
        [MemberData(nameof(Answers))]
        public async Task CityAndStateComeFromTheFirstServiceThatKnowsTheZip(
            int zippopotamStatus, string zippopotamJson, int geoNamesStatus, string geoNamesJson,
            int positionStackStatus, string positionStackJson, string city, string state)
        {
            proxy.Answers["api.zippopotam.us/us/90210"] = (zippopotamStatus, zippopotamJson);
            proxy.Answers["api.geonames.org/postalCodeLookupJSON?postalcode=90210"] = (geoNamesStatus, geoNamesJson);
            // The key stops at "?", so it matches whatever query parameters the request carries.
            proxy.Answers["api.positionstack.com/v1/forward?"] = (positionStackStatus, positionStackJson);

            var result = await ZipCodeLookupService.GetCityStateByZipAsync("90210");

            // The null-conditional access lets the all-failures row compare null with null.
            Assert.Equal(city, result?.City);
            Assert.Equal(state, result?.State);
        }

        [Fact]
        public async Task ShortZipIsNotLookedUp()
        {
            Assert.Null(await ZipCodeLookupService.GetCityStateByZipAsync("9021"));
            // No recorded requests means the four-digit zip was rejected before any network call.
            Assert.Empty(proxy.Requests);
        }
    }
}
