/*
 * Parses an XML query, finds its From feature in the session's cache, and has the session's DAL
 * select the resulting table.
 */
using Pims;
using Pims.Api;
using Pims.Api.Queries;
using System;

namespace Renraro.Api
{
    /// <summary>
    /// Runs PIM queries for a session
    /// </summary>
    public class RenraroApi
    {
        private readonly ISesInfo sesInfo;

        public RenraroApi(ISesInfo sesInfo)
        {
            this.sesInfo = sesInfo;
        }

        public PTable ExecuteQuery(string xmlQuery)
        {
            var query = PXmlQuery.Parse(xmlQuery);
            // A query without From throws before the lookup, and an unknown feature id throws
            // NotFoundException.
            var baseFeature = sesInfo.Cache.Features.GetByID(query.FromFeatureId ?? throw new ArgumentException("A query needs a From feature."));
            return sesInfo.DAL.Table.Select(query, new Feature(baseFeature));
        }
    }
}
