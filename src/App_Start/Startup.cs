/*
 * OWIN startup that configures SignalR timeouts, mounts SignalR under /signalR with open CORS,
 * starts the status thread with a 2500 ms interval, maps SignalR again at its default path and
 * then serves Swagger UI built from this assembly's Web API controllers. The Swagger step adds
 * operation and schema processors, sorts tags and operations alphabetically, rebuilds the path
 * list in key order after generation, and describes models as Swagger 2 schemas with camelCase
 * property names and enums written as strings.
 */
using Newtonsoft.Json;
using Owin;
using System;
using System.Configuration;
using Microsoft.AspNet.SignalR;
using Renraro.ClientAPI.Hubs.Status;
using Renraro.ClientAPI.Controllers;
using Renraro.Lib.Logging;
using NJsonSchema.NewtonsoftJson.Generation;
using Newtonsoft.Json.Serialization;
using Pims.Web.Swagger.Processors;
using Renraro.Web.Logic;
using Pims.Web.Handlers;
using NJsonSchema;
using Newtonsoft.Json.Converters;
using Renraro.Lib;
using Microsoft.Owin.Cors;
using NSwag;
using System.Reflection;
using NSwag.Generation.WebApi;
using NSwag.AspNet.Owin;
using System.Linq;
using NJsonSchema.Generation;

namespace Renraro.ClientAPI.App_Start
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            //SignalR seems to be invoking signalr/hubs and thus breaking the Swagger documentation. To prevent this we map it here
            GlobalHost.Configuration.DisconnectTimeout = TimeSpan.FromSeconds(100);
            // Setting DisconnectTimeout also resets KeepAlive to a third of it, so KeepAlive has
            // to be set afterwards; 10 seconds stays within the 100 / 3 ≈ 33 second limit SignalR
            // enforces.
            GlobalHost.Configuration.KeepAlive = TimeSpan.FromSeconds(10);
            app.Map("/signalR", map =>
            {
                // Any origin may call the hubs, but only inside this /signalR branch.
                map.UseCors(CorsOptions.AllowAll);
                HubConfiguration hubConfiguration = new HubConfiguration();
                hubConfiguration.EnableDetailedErrors = true;
                // With proxies off, no hubs script is generated, which keeps that route out of the
                // Swagger output.
                hubConfiguration.EnableJavaScriptProxies = false;
                map.RunSignalR(hubConfiguration);
            });

            // Start the query status thread 2.5 seconds
            StatusThread.Start(2500);
            
            app.MapSignalR();
            swaggerSetup(app);
        }

        internal static void swaggerSetup(IAppBuilder app)
        {
            app.UseSwaggerUi(typeof(Startup).Assembly, s =>
            {
                // Used for controllers that have no attribute route of their own.
                s.GeneratorSettings.DefaultUrlTemplate = "api/{controller}/{id}";
                s.GeneratorSettings.Title = "Renraro Web Client";

                // Api processors
                s.GeneratorSettings.OperationProcessors.Add(new OperationIDProcessor());
                s.GeneratorSettings.OperationProcessors.Add(new TagOperationProcessor());
                s.GeneratorSettings.OperationProcessors.Add(new MultipartOperationProcessor());
                s.GeneratorSettings.OperationProcessors.Add(new RequestBodyOperationProcessor());
                s.GeneratorSettings.OperationProcessors.Add(new ReApplyOptionalRouteParameterOperationFilter());

                // Operation ordering
                s.TagsSorter = "alpha";
                s.OperationsSorter = "alpha";

                // BusinessRules and other random stuff has some wild result paths. Order them to make it more managable
                s.PostProcess = (OpenApiDocument document) =>
                {
                    // The sorted copy is built before Clear, so re-adding does not read from a
                    // collection that is being emptied.
                    var orderedPaths = document.Paths.OrderBy(p => p.Key).ToDictionary(p => p.Key, p => p.Value);
                    document.Paths.Clear();

                    foreach (var path in orderedPaths)
                    {
                        document.Paths.Add(path.Key, path.Value);
                    }

                    // Order the tags
                    document.Tags = document.Tags?.OrderBy(t => t.Name).ToList();
                };

                // Schema processors
                NewtonsoftJsonSchemaGeneratorSettings jsonSettings = new NewtonsoftJsonSchemaGeneratorSettings
                {
                    SchemaType = SchemaType.Swagger2,
                    FlattenInheritanceHierarchy = true,
                    AllowReferencesWithProperties = false,
                };
                // The settings object is a reference, so processors and serializer options added
                // below still take effect.
                s.GeneratorSettings.SchemaSettings = jsonSettings;
                jsonSettings.SchemaProcessors.Add(new XEnumVarnamesNswagSchemaProcessor());
                jsonSettings.SchemaProcessors.Add(new KnowTypesSchemaProcessor());
                jsonSettings.SchemaProcessors.Add(new OptionalParameterProcessor());

                // Json serializer settings
                jsonSettings.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                // Enum schemas list member names instead of numbers, matching the camelCase
                // contract above.
                jsonSettings.SerializerSettings.Converters.Add(new StringEnumConverter());
            });
        }
    }
}
