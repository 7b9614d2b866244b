/*
 * Takes a multipart upload for one item and one file or image feature. It first checks the feature
 * against the base feature, then reads the first file part, loads the item's row through a query,
 * stores the bytes as a new published binary, and finally points the item's value at that binary
 * and saves the table.
 */
using Pims.Api;
using Pims.Dal;
using Renraro.Api;
using Renraro.Lib.Exceptions;
using Renraro.Model.Binaries;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Pims.Web.Binaries
{
    public static class UploadBinaryService
    {
        /// <summary>
        /// Stores the file posted in the multipart request as a binary and makes it the item's value for the file or image feature
        /// </summary>
        public static async Task<PValue> UploadBinaryFromRequestAsync(ISesInfo sesInfo, HttpRequestMessage request, int itemId, string baseFeatureIdOrName,
            string featureIdOrName, string language, CancellationToken cancellationToken)
        {
            var baseFeature = sesInfo.Cache.Features.GetCFeatureByNameOrId(baseFeatureIdOrName);
            var feature = sesInfo.Cache.Features.GetCFeatureByNameOrId(featureIdOrName);
            // The feature must belong to the given base feature and be of type File or Image;
            // anything else is rejected before the request body is read.
            if (feature.BaseFeatureID != baseFeature.ID || (feature.DataType != FeatureDataType.File && feature.DataType != FeatureDataType.Image))
            {
                throw new ArgumentException($"{feature.Name} is no file or image feature of {baseFeature.Name}.");
            }
            // Form fields without a file name are skipped; only the first part that has a file
            // name is used.
            var file = (await request.Content.ReadAsMultipartAsync(cancellationToken)).Contents.FirstOrDefault(part => part.Headers.ContentDisposition?.FileName != null)
                ?? throw new ArgumentException("The request holds no file.");
            // Quotes are trimmed, and Path.GetFileName drops any directory part the client sent.
            var fileName = Path.GetFileName(file.Headers.ContentDisposition.FileName.Trim('"'));

            // The Where uses the id-equality clause form, selecting only this feature in the given
            // language.
            var table = new RenraroApi(sesInfo).ExecuteQuery($"<Query><Select languages='{language}'><Feature id='{feature.ID}' /></Select><From id='{baseFeature.ID}' />" +
                $"<Where><Clause id='id' operator='=' value='{itemId}' /></Where></Query>");
            var row = table.FindByID(itemId) ?? throw new NotFoundException($"The item {itemId} of {baseFeature.Name} does not exist.");

            // Each upload gets a new binary id, so an earlier binary of the item is not
            // overwritten.
            var binaryId = Guid.NewGuid();
            var status = sesInfo.DAL.Binaries.SaveBinaryData(binaryId, BinaryVariantState.Published, await file.ReadAsStreamAsync(),
                feature.DataType == FeatureDataType.Image ? BinaryDataType.Image : BinaryDataType.File,
                new BinaryInfo(fileName, true) { FileExtension = Path.GetExtension(fileName).TrimStart('.'), ModifiedDate = DateTime.Now });
            // On an Error state the item is left unchanged, because the exception comes before the
            // value is set.
            if (status.CurrentState == ProgressUpdateState.Error)
            {
                throw new Exception(status.Error);
            }
            // String holds the binary id in "N" form, 32 hex digits without hyphens, and Text
            // holds the file name; a null language becomes the neutral "".
            var value = new ValueSingle { FeatureID = feature.ID, Language = language ?? "", String = binaryId.ToString("N"), Text = fileName };
            row.SetValue(value);
            // No default values are applied, so only this value of the row is written.
            sesInfo.DAL.Table.Update(table, null, ApplyDefaultValues.Never, EnforceFilteredValues.No);
            return value;
        }
    }
}
