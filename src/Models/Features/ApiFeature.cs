/*
 * Builds the client's view of a feature from an ICFeature, looking up the base feature's name in
 * the session cache.
 */
using Pims;
using Renraro.Api;

namespace Renraro.ClientAPI.Models.Features
{
    /// <summary>
    /// A feature with the name of its base feature
    /// </summary>
    public class ApiFeature
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public FeatureDataType DataType { get; set; }

        public bool IsKey { get; set; }

        public int? BaseFeatureId { get; set; }

        public string BaseFeatureName { get; set; }

        /// <summary>
        /// BaseFeatureName is null when BaseFeatureID has no value; otherwise it is the name of the
        /// cached feature with that id, e.g. BaseFeatureID 12 gives the name of cached feature 12.
        /// </summary>
        public static ApiFeature FromCFeature(ICFeature feature, ISesInfo sesInfo) => new ApiFeature
        {
            Id = feature.ID,
            Name = feature.Name,
            DataType = feature.DataType,
            IsKey = feature.IsKey,
            BaseFeatureId = feature.BaseFeatureID,
            BaseFeatureName = feature.BaseFeatureID.HasValue ? sesInfo.Cache.Features.GetByID(feature.BaseFeatureID.Value).Name : null,
        };
    }
}
