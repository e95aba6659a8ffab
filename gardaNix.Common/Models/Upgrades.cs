using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace gardaNix.Common.Models
{
    public class UpgradeData
    {
        public UpgradeProtocolData UpgradeProtocolData { get; set; }
        public UpgradeFeatureData UpgradeServerData { get; set; }
    }

    public class UpgradeProtocolData
    {
        public UpgradeFeatureData Wireguard { get; set; }
    }

    public class UpgradeFeatureData
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
        public AvailableFeatures Features { get; set; }
    }

    public class AvailableFeatures
    {
        public string Title { get; set; }
        public List<string> List { get; set; }
    }

    public class AppUpdate
    {
        public string Url { get; set; }
        [JsonConverter(typeof(VersionConverter))]
        public Version Version { get; set; }
        public string Text { get; set; }
        public bool Force { get; set; }
    }
}
