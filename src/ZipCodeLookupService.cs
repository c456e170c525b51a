/*
 * Resolves a US ZIP code to a city and state by trying three lookup services in turn: Zippopotam,
 * then GeoNames, then PositionStack. Each attempt sends one GET through a shared HttpClient and
 * reads the JSON body with System.Text.Json. It returns the first place in that service's result
 * list, so a later service is asked only when an earlier one yields nothing. Errors are written to
 * the console and never leave the method, and the caller gets null when the input is rejected or
 * all three services fail.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text.Json;

namespace Timesheet_WinUI3
{
    public static class ZipCodeLookupService
    {
        /// <summary>
        /// One client is shared by every call and every service, so connections can be reused
        /// across lookups.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        private const string GeoNamesUsername = "YOUR_GEONAMES_USERNAME"; // Replace with your actual GeoNames username
        private const string PositionStackApiKey = "YOUR_POSITIONSTACK_API_KEY"; // Replace with your actual PositionStack API key

        public static async Task<(string City, string State)?> GetCityStateByZipAsync(string zip)
        {
            // Null, blank or shorter-than-five input returns before any network call; longer
            // strings such as "12345-6789" pass and are sent unchanged.
            if (string.IsNullOrWhiteSpace(zip) || zip.Length < 5)
                return null;

            // Primary: Zippopotam (US only, no API key required)
            try
            {
                var response = await httpClient.GetAsync($"http://api.zippopotam.us/us/{zip}");
                // A non-success status here falls through to GeoNames without logging, unlike the
                // two fallbacks.
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var zippopotamData = JsonSerializer.Deserialize<ZippopotamResponse>(json);
                    
                    // When Places is null, the lifted Count comparison is false, so a missing or
                    // empty list also falls through.
                    if (zippopotamData != null && zippopotamData.Places?.Count > 0)
                    {
                        // Only the first match is used, even if the list holds several places.
                        var place = zippopotamData.Places[0];
                        return (place.PlaceName, place.State);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed so the next service is still tried.
                Console.WriteLine($"Zippopotam failed: {ex.Message}");
            }

            // Fallback 1: GeoNames (requires username)
            try
            {
                var geoUrl = $"http://api.geonames.org/postalCodeLookupJSON?postalcode={zip}&country=US&username={GeoNamesUsername}";
                var response = await httpClient.GetAsync(geoUrl);
                
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var geoData = JsonSerializer.Deserialize<GeoNamesResponse>(json);
                    
                    if (geoData != null && geoData.PostalCodes?.Count > 0)
                    {
                        var place = geoData.PostalCodes[0];
                        return (place.PlaceName, place.State);
                    }
                }
                else
                {
                    Console.WriteLine($"GeoNames failed with status code: {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"GeoNames failed: {ex.Message}");
            }

            // Fallback 2: PositionStack (requires API key)
            try
            {
                var posUrl = $"http://api.positionstack.com/v1/forward?access_key={PositionStackApiKey}&query={zip}&country=us";
                var response = await httpClient.GetAsync(posUrl);
                
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    var posData = JsonSerializer.Deserialize<PositionStackResponse>(json);
                    
                    if (posData != null && posData.Data?.Count > 0)
                    {
                        var firstMatch = posData.Data[0];
                        return (firstMatch.PlaceName, firstMatch.State);
                    }
                }
                else
                {
                    Console.WriteLine($"PositionStack failed with status code: {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"PositionStack failed: {ex.Message}");
            }

            // Reached only when no service produced a match.
            return null;
        }
    }
}
