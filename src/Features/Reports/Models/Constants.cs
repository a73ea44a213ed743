/*
 * Gives the report screens shared, day-first date and time format strings, a placeholder image
 * path and static lookup tables keyed by integer codes. The tables are static readonly, which
 * fixes each reference but not its contents. Any change to an entry is therefore seen everywhere
 * in the process.
 */
using System.Collections.Generic;

namespace AdminSite.Features.Reports.Models
{
    public class Constants
    {
        public static readonly string ShortDateFormat = "dd/MM/yyyy";
        public static readonly string LongDateFormat = "dd/MM/yyyy HH:mm:ss";
        public static readonly string ShortTimeFormat = "HH:mm";
        public static readonly string LongTimeFormat = "HH:mm:ss";
        public static readonly string CameraLinkDefault = "images/camera-placeholder.png";
        /// <summary>
        /// Maps a type code to a full name, a short label and a hex colour. Looking up a code
        /// outside 1 to 4 with the indexer throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<int, TagInfo> TypeCodeToName = new Dictionary<int, TagInfo>()
        {
            {1, new TagInfo(){FullName = "Mobile Linen Hubs", DisplayName = "MLH", Color = "#0093D7"}},
            {2, new TagInfo(){FullName = "Fixed Linen Hubs", DisplayName = "FLH", Color = "#FF9800" }},
            {3, new TagInfo(){FullName = "MultiSoil", DisplayName = "MS" , Color = "#19A98C"}},
            {4, new TagInfo(){FullName = "Linen Station", DisplayName = "LS", Color = "#797CD2" }}
        };
        /// <summary>
        /// The keys are not contiguous, since 1 and 5 are absent, so indexing by an unlisted
        /// billing region id throws.
        /// </summary>
        public static readonly Dictionary<int, BillingRegionInfo> BillingRegionToName = new Dictionary<int, BillingRegionInfo>()
        {
            {2, new BillingRegionInfo(){RegionName = "Melbourne"}},
            {3, new BillingRegionInfo(){RegionName = "Adelaide"}},
            {4, new BillingRegionInfo(){RegionName = "Albury"}},
            {7, new BillingRegionInfo(){RegionName = "Colac"}},
            {6, new BillingRegionInfo(){RegionName = "Cairns"}}
        };
        /// <summary>
        /// These entries set no DisplayName, so it stays an empty string.
        /// </summary>
        public static readonly Dictionary<int, TagInfo> EventTypeToName = new Dictionary<int, TagInfo>()
        {
            {1, new TagInfo(){FullName = "Adjustment Event", Color = "#F44336" }},
            {2, new TagInfo(){FullName = "Soil Event", Color = "#06D79C" }},
            {3, new TagInfo(){FullName = "Shipping Event", Color = "#0093D7"}}
        };
        /// <summary>
        /// Maps a region id to a list of billing region ids. Every listed id is a key of
        /// BillingRegionToName. Key 0, the default RegionId in the filters, lists all five.
        /// </summary>
        public static readonly Dictionary<int, List<int>> RegionMappings = new Dictionary<int, List<int>>()
        {
            { 0, new List<int>(){3, 4, 6, 7, 2} },
            { 2, new List<int>(){4, 7, 2} },
            { 3, new List<int>(){3, 4, 6, 7, 2} },
            { 6, new List<int>(){6} },
            { 7, new List<int>(){3, 4, 6, 7, 2} }
        };
        /// <summary>
        /// Only type codes 3 and 4 have an entry here.
        /// </summary>
        public static readonly Dictionary<int, string> TypeCodeFleetMapping = new Dictionary<int, string>()
        {
            {3, "2080284" },
            {4, "2051871" }
        };
    }
    /// <summary>
    /// Label and colour holder; each property defaults to an empty string, never null.
    /// </summary>
    public class TagInfo
    {
        public string FullName { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
    }
    public class BillingRegionInfo
    {
        public string RegionName { get; set; } = string.Empty;
    }
}
