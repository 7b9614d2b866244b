using Renraro.Data;
using Renraro.Lib.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Renraro.Api
{
    /// <summary>
    /// A feature: a base feature (Product, ...) whose items are the PIM's data, or a feature of a base feature that holds values of its items
    /// </summary>
    public interface ICFeature
    {
        int ID { get; }

        string Name { get; }

        /// <summary>The base feature the feature belongs to; null for a base feature</summary>
        int? BaseFeatureID { get; }

        FeatureDataType DataType { get; }

        /// <summary>Whether the feature's value identifies an item</summary>
        bool IsKey { get; }

        bool CanOrderItems { get; }
    }

    public static class FeatureValues
    {
        /// <summary>
        /// Whether the text is a value of the feature's data type
        /// </summary>
        public static bool IsValidValue(this ICFeature feature, string value)
        {
            switch (feature.DataType)
            {
                case FeatureDataType.Number:
                    return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out _);
                case FeatureDataType.Boolean:
                    return bool.TryParse(value, out _);
                case FeatureDataType.Date:
                    return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
                default:
                    return true;
            }
        }
    }

    public enum FeatureDataType
    {
        String,
        Text,
        Number,
        Boolean,
        Date,
        File,
        Image,
    }

    public class CFeature : ICFeature
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int? BaseFeatureID { get; set; }

        public FeatureDataType DataType { get; set; }

        public bool IsKey { get; set; }

        public bool CanOrderItems { get; set; }
    }

    /// <summary>
    /// All features
    /// </summary>
    public class CFeatures
    {
        private readonly List<ICFeature> features;

        internal CFeatures(Db db)
        {
            features = db.Query("select * from Features order by ID", r => (ICFeature)new CFeature
            {
                ID = Convert.ToInt32(r["ID"]),
                Name = (string)r["Name"],
                BaseFeatureID = (int?)(r["BaseFeatureID"] as long?),
                DataType = (FeatureDataType)Enum.Parse(typeof(FeatureDataType), (string)r["DataType"]),
                IsKey = Convert.ToBoolean(r["IsKey"]),
                CanOrderItems = Convert.ToBoolean(r["CanOrderItems"]),
            });
        }

        public IEnumerable<ICFeature> All => features;

        public ICFeature GetByID(int featureId) =>
            features.FirstOrDefault(f => f.ID == featureId) ?? throw new NotFoundException($"The feature {featureId} does not exist.");

        /// <summary>
        /// The feature with this name (in any case), or with this id
        /// </summary>
        public ICFeature GetCFeatureByNameOrId(string nameOrId) =>
            features.FirstOrDefault(f => string.Equals(f.Name, nameOrId, StringComparison.OrdinalIgnoreCase))
            ?? (int.TryParse(nameOrId, out var id) ? GetByID(id) : throw new NotFoundException($"The feature '{nameOrId}' does not exist."));
    }
}
