/*
 * Maps the JSON answers of three zip-code services onto classes that each end in a place name and
 * a state, so every answer can be read the same way. Each JsonPropertyName names the service's own
 * field, one of them containing a space. Fields not listed are skipped by System.Text.Json.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Timesheet_WinUI3
{
    /// <summary>
    /// The parts of the zip-code services' JSON answers that ZipCodeLookupService reads.
    /// </summary>
    public class ZippopotamResponse
    {
        [JsonPropertyName("places")]
        public List<ZippopotamPlace> Places { get; set; }
    }

    public class ZippopotamPlace
    {
        [JsonPropertyName("place name")]
        public string PlaceName { get; set; }

        [JsonPropertyName("state")]
        public string State { get; set; }
    }

    public class GeoNamesResponse
    {
        [JsonPropertyName("postalcodes")]
        public List<GeoNamesPostalCode> PostalCodes { get; set; }
    }

    public class GeoNamesPostalCode
    {
        [JsonPropertyName("placeName")]
        public string PlaceName { get; set; }

        /// <summary>
        /// GeoNames gives the state as adminName1; it is read into State to match the other
        /// services.
        /// </summary>
        [JsonPropertyName("adminName1")]
        public string State { get; set; }
    }

    public class PositionStackResponse
    {
        [JsonPropertyName("data")]
        public List<PositionStackResult> Data { get; set; }
    }

    public class PositionStackResult
    {
        /// <summary>
        /// This service's locality and region fill PlaceName and State.
        /// </summary>
        [JsonPropertyName("locality")]
        public string PlaceName { get; set; }

        [JsonPropertyName("region")]
        public string State { get; set; }
    }
}
