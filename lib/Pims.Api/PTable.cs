using Renraro.Api;
using Renraro.Model;
using Renraro.Model.SupplierPortal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pims.Api
{
    /// <summary>
    /// A feature as the rows of a table use it
    /// </summary>
    public class Feature
    {
        public Feature(ICFeature cFeature)
        {
            ID = cFeature.ID;
        }

        public int ID { get; }
    }

    /// <summary>
    /// A value of a row for a feature in a language ('' when the value is not localized)
    /// </summary>
    public abstract class PValue
    {
        public int FeatureID { get; set; }

        public string Language { get; set; } = "";

        /// <summary>
        /// The value as JSON
        /// </summary>
        public string GetJson(SecurityHandling securityHandling, object formatting) =>
            Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() });
    }

    /// <summary>
    /// Whether reading a value checks the user's rights on it
    /// </summary>
    public enum SecurityHandling
    {
        Ignore,
    }

    public class ValueSingle : PValue
    {
        public string String { get; set; }

        public string Text { get; set; }
    }

    public enum PRowVersion
    {
        Original,
        Edited,
    }

    public enum PermitKindToCheck
    {
        OnlyGroup,
    }

    /// <summary>
    /// The permits granted on a row
    /// </summary>
    public class RowPermits
    {
        public RowPermits(Permits granted)
        {
            Granted = granted;
        }

        public Permits Granted { get; }

        /// <summary>
        /// Every bit asked for must be granted. With only Read granted, asking for Read | Write
        /// gives false and asking for Read gives true.
        /// </summary>
        public bool HasAccess(Permits permits, PermitKindToCheck kind) => (Granted & permits) == permits;
    }

    /// <summary>
    /// An item as a row of a query's table, with its values in the query's languages
    /// </summary>
    public class PRow
    {
        internal PRow(int itemId, int parentId, int order, Feature featureBase, string language)
        {
            ItemID = itemId;
            ParentID = parentId;
            Order = order;
            FeatureBase = featureBase;
            Language = language;
        }

        public int ItemID { get; internal set; }

        public int ParentID { get; private set; }

        public int Order { get; }

        public Feature FeatureBase { get; }

        /// <summary>The language in which the row's values are read</summary>
        public string Language { get; }

        /// <summary>
        /// A row starts with Read and Write granted until other permits are set on it.
        /// </summary>
        public RowPermits PermitsOnRow { get; internal set; } = new RowPermits(Permits.Read | Permits.Write);

        public PRowVersion Version { get; internal set; } = PRowVersion.Original;

        public bool IsNew { get; internal set; }

        public SupplierItemStatus SupplierItemStatus { get; internal set; }

        internal List<PValue> Values { get; } = new List<PValue>();

        /// <summary>
        /// The value for the feature in the row's language, else its value that is not localized, else a new empty value
        /// </summary>
        public PValue GetValue(Feature feature) =>
            Values.Where(v => v.FeatureID == feature.ID && (v.Language == Language || v.Language == "")).OrderBy(v => v.Language == "").FirstOrDefault()
            ?? new ValueSingle { FeatureID = feature.ID };

        /// <summary>
        /// Replaces only the value with the same feature and language, so a localized value and the
        /// value that is not localized can live side by side. GetValue prefers the localized one
        /// because false sorts before true.
        /// </summary>
        public void SetValue(PValue value)
        {
            // Removing first keeps at most one value per feature and language.
            Values.RemoveAll(v => v.FeatureID == value.FeatureID && v.Language == value.Language);
            Values.Add(value);
            // Any set marks the row as edited, even when the new value equals the old one.
            Version = PRowVersion.Edited;
        }

        /// <summary>
        /// The caller chooses the version, so moving a row need not count as an edit.
        /// </summary>
        public void SetParentID(int parentId, PRowVersion version)
        {
            ParentID = parentId;
            Version = version;
        }
    }

    /// <summary>
    /// The rows that a query answered; rows are added between BeginUpdate and EndUpdate
    /// </summary>
    public class PTable
    {
        private readonly string language;
        private int updating;

        internal PTable(string language)
        {
            this.language = language;
        }

        public List<PRow> Rows { get; } = new List<PRow>();

        public PRow FindByID(int itemId) => Rows.FirstOrDefault(row => row.ItemID == itemId);

        /// <summary>
        /// Calls nest: each BeginUpdate needs its own EndUpdate, and rows can be added while any of
        /// them is open.
        /// </summary>
        public void BeginUpdate() => updating++;

        public void EndUpdate() => updating--;

        public PRow AddNewRow(int itemId, int parentId, object parentRow, SupplierItemStatus supplierItemStatus, object supplier, Feature feature,
            object template, ItemBrand itemBrand, int order, string createdBy, string modifiedBy)
        {
            if (updating == 0)
            {
                throw new InvalidOperationException("Rows are added between BeginUpdate and EndUpdate.");
            }
            // Added rows start as new and already edited, while other rows start as Original. They
            // read their values in the table's language.
            var row = new PRow(itemId, parentId, order, feature, language) { IsNew = true, Version = PRowVersion.Edited, SupplierItemStatus = supplierItemStatus };
            Rows.Add(row);
            return row;
        }
    }
}
