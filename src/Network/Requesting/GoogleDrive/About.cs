/*
 * Describes a JSON payload of account details (user, storage quotas, import and export formats,
 * role info, upload size limits) as a type Newtonsoft.Json can fill. Each JsonProperty attribute
 * ties a property to its exact JSON key, so renaming a C# property leaves binding unchanged, while
 * editing the attribute string breaks it. Numeric and boolean members are nullable, so a key
 * absent from the reply stays null rather than becoming zero or false. The nested classes model
 * the elements of the JSON arrays, and each has a public parameterless constructor the
 * deserializer can call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BackItUp.Network.Requesting.GoogleDrive
{
    public class About
    {
        public About()
        {
        }

        /// <summary>
        /// One entry per item type, each listing the role sets that apply to it.
        /// </summary>
        [JsonProperty("additionalRoleInfo")]
        public IList<AdditionalRoleInfoData> AdditionalRoleInfo { get; set; }

        [JsonProperty("domainSharingPolicy")]
        public String DomainSharingPolicy { get; set; }

        [JsonProperty("etag")]
        public String ETag { get; set; }

        [JsonProperty("exportFormats")]
        public IList<ExportFormatsData> ExportFormats { get; set; }

        [JsonProperty("features")]
        public IList<FeaturesData> Features { get; set; }

        /// <summary>
        /// Plain strings as they appear in the reply; no colour parsing happens here.
        /// </summary>
        [JsonProperty("folderColorPalette")]
        public IList<string> FolderColorPalette { get; set; }

        [JsonProperty("importFormats")]
        public IList<ImportFormatsData> ImportFormats { get; set; }

        [JsonProperty("isCurrentAppInstalled")]
        public Boolean? IsCurrentAppInstalled { get; set; }

        [JsonProperty("kind")]
        public String Kind { get; set; }

        [JsonProperty("languageCode")]
        public String LanguageCode { get; set; }

        /// <summary>
        /// Nullable so a reply without this key can be told apart from an id of zero.
        /// </summary>
        [JsonProperty("largestChangeId")]
        public long? LargestChangeId { get; set; }

        [JsonProperty("maxUploadSizes")]
        public IList<MaxUploadSizesData> MaxUploadSizes { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("permissionId")]
        public String PermissionId { get; set; }

        [JsonProperty("quotaBytesByService")]
        public IList<QuotaBytesByServiceData> QuotaBytesByService { get; set; }

        /// <summary>
        /// Byte counts use long because account quotas can exceed the int range.
        /// </summary>
        [JsonProperty("quotaBytesTotal")]
        public long? QuotaBytesTotal { get; set; }

        [JsonProperty("quotaBytesUsed")]
        public long? QuotaBytesUsed { get; set; }

        /// <summary>
        /// Kept apart from QuotaBytesUsed and QuotaBytesUsedInTrash; no total is derived from these
        /// values here.
        /// </summary>
        [JsonProperty("quotaBytesUsedAggregate")]
        public long? QuotaBytesUsedAggregate { get; set; }

        [JsonProperty("quotaBytesUsedInTrash")]
        public long? QuotaBytesUsedInTrash { get; set; }

        [JsonProperty("quotaType")]
        public String QuotaType { get; set; }

        [JsonProperty("remainingChangeIds")]
        public long? RemainingChangeIds { get; set; }

        [JsonProperty("rootFolderId")]
        public String RootFolderId { get; set; }

        [JsonProperty("selfLink")]
        public String SelfLink { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }

        /// <summary>
        /// Binds one element of the additionalRoleInfo array; RoleSets pairs a primary role with
        /// its extra roles.
        /// </summary>
        public class AdditionalRoleInfoData
        {
            public AdditionalRoleInfoData()
            {
            }

            [JsonProperty("roleSets")]
            public IList<RoleSetsData> RoleSets { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }

            public class RoleSetsData
            {
                public RoleSetsData()
                {
                }

                [JsonProperty("additionalRoles")]
                public IList<string> AdditionalRoles { get; set; }

                [JsonProperty("primaryRole")]
                public string PrimaryRole { get; set; }
            }
        }

        /// <summary>
        /// Source names one format, and Targets lists the formats it can be exported to.
        /// </summary>
        public class ExportFormatsData
        {
            public ExportFormatsData()
            {
            }

            [JsonProperty("source")]
            public string Source { get; set; }

            [JsonProperty("targets")]
            public IList<string> Targets { get; set; }
        }

        public class FeaturesData
        {
            public FeaturesData()
            {
            }

            [JsonProperty("featureName")]
            public string FeatureName { get; set; }

            /// <summary>
            /// Nullable double, because the rate may be fractional or left out of the reply.
            /// </summary>
            [JsonProperty("featureRate")]
            public double? FeatureRate { get; set; }
        }

        public class ImportFormatsData
        {
            public ImportFormatsData()
            {
            }

            [JsonProperty("source")]
            public string Source { get; set; }

            [JsonProperty("targets")]
            public IList<string> Targets { get; set; }
        }

        /// <summary>
        /// Size is nullable, so a limit left out of the reply reads as null rather than zero.
        /// </summary>
        public class MaxUploadSizesData
        {
            public MaxUploadSizesData()
            {
            }

            [JsonProperty("size")]
            public long? Size { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }
        }

        /// <summary>
        /// Per-service usage; the values are not summed against QuotaBytesUsed anywhere here.
        /// </summary>
        public class QuotaBytesByServiceData
        {
            public QuotaBytesByServiceData()
            {
            }

            [JsonProperty("bytesUsed")]
            public long? BytesUsed { get; set; }

            [JsonProperty("serviceName")]
            public string ServiceName { get; set; }
        }
    }
}
