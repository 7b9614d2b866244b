/*
 * NSwag processors that adjust the generated OpenAPI document. The operation processors set each
 * operation's id and single tag from the controller name, add a required file form parameter to
 * multipart actions, describe the remaining method parameters as body parameters, and make
 * optional route parameters not required. The schema processors add the enum member names as
 * x-enum-varnames, generate schemas for types named with [KnownType], and drop nullable properties
 * from the required list.
 */
using Namotion.Reflection;
using NJsonSchema;
using NJsonSchema.Generation;
using NSwag;
using NSwag.Annotations;
using NSwag.Generation.Processors;
using NSwag.Generation.Processors.Contexts;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Http;

namespace Pims.Web.Swagger.Processors
{
    /// <summary>
    /// The operation id: Controller_Action
    /// </summary>
    public class OperationIDProcessor : IOperationProcessor
    {
        public bool Process(OperationProcessorContext context)
        {
            // The same Tag is used as for the tag itself, so an action Get on ItemsController gets
            // the id "Items_Get".
            context.OperationDescription.Operation.OperationId = $"{TagOperationProcessor.Tag(context)}_{context.MethodInfo.Name}";
            return true;
        }
    }

    /// <summary>
    /// The tag of an operation: its controller's name without "Controller"
    /// </summary>
    public class TagOperationProcessor : IOperationProcessor
    {
        public bool Process(OperationProcessorContext context)
        {
            var tag = Tag(context);
            // Any tags that were already set are replaced by this one.
            context.OperationDescription.Operation.Tags = new List<string> { tag };
            // The document lists each tag once, however many operations use it.
            if (!context.Document.Tags.Any(t => t.Name == tag))
            {
                context.Document.Tags.Add(new OpenApiTag { Name = tag });
            }
            return true;
        }

        /// <summary>
        /// Only a trailing "Controller" is removed: "ItemsController" becomes "Items", while
        /// "ControllerBase" stays as it is.
        /// </summary>
        internal static string Tag(OperationProcessorContext context) => Regex.Replace(context.ControllerType.Name, "Controller$", "");
    }

    /// <summary>
    /// An action with [OpenApiBodyParameter("multipart/form-data")] takes a file as form data
    /// </summary>
    public class MultipartOperationProcessor : IOperationProcessor
    {
        public bool Process(OperationProcessorContext context)
        {
            // The "== true" makes a missing attribute count as not multipart.
            if (context.MethodInfo.GetCustomAttribute<OpenApiBodyParameterAttribute>()?.MimeTypes.Contains("multipart/form-data") == true)
            {
                var operation = context.OperationDescription.Operation;
                operation.Consumes = new List<string> { "multipart/form-data" };
                // A required form-data parameter named "file" of file type is added next to any
                // parameters already there.
                operation.Parameters.Add(new OpenApiParameter { Name = "file", Kind = OpenApiParameterKind.FormData, Type = JsonObjectType.File, IsRequired = true });
            }
            return true;
        }
    }

    /// <summary>
    /// The parameter that is neither in the route nor in the query is the request body, with the schema of its type
    /// </summary>
    public class RequestBodyOperationProcessor : IOperationProcessor
    {
        public bool Process(OperationProcessorContext context)
        {
            var operation = context.OperationDescription.Operation;
            // CancellationToken and every parameter already described by name, such as route or
            // query parameters, are skipped. Each remaining parameter becomes a body parameter,
            // required unless it has a C# default value.
            foreach (var parameter in context.MethodInfo.GetParameters().Where(p => p.ParameterType != typeof(CancellationToken) && operation.Parameters.All(o => o.Name != p.Name)))
            {
                operation.Parameters.Add(new OpenApiParameter
                {
                    Name = parameter.Name,
                    Kind = OpenApiParameterKind.Body,
                    IsRequired = !parameter.HasDefaultValue,
                    Schema = context.SchemaGenerator.GenerateWithReferenceAndNullability<JsonSchema>(parameter.ParameterType.ToContextualType(), false, context.SchemaResolver),
                });
            }
            return true;
        }
    }

    /// <summary>
    /// A route parameter that the route marks optional ({name?}) is not required
    /// </summary>
    public class ReApplyOptionalRouteParameterOperationFilter : IOperationProcessor
    {
        public bool Process(OperationProcessorContext context)
        {
            // Only a Route attribute on the method is read; without one the template is empty and
            // nothing matches.
            var template = context.MethodInfo.GetCustomAttribute<RouteAttribute>()?.Template ?? "";
            // This matches "{id?}" and "{id:int?}" but not "{id}".
            foreach (var parameter in context.OperationDescription.Operation.Parameters.Where(p => p.Kind == OpenApiParameterKind.Path
                && Regex.IsMatch(template, @"\{" + p.Name + @"(:[^}?]*)?\?\}")))
            {
                parameter.IsRequired = false;
            }
            return true;
        }
    }

    /// <summary>
    /// The names of an enum's values as x-enum-varnames
    /// </summary>
    public class XEnumVarnamesNswagSchemaProcessor : ISchemaProcessor
    {
        public void Process(SchemaProcessorContext context)
        {
            if (context.Schema.IsEnumeration)
            {
                // ExtensionData is created when it is null, so entries already there are kept.
                context.Schema.ExtensionData = context.Schema.ExtensionData ?? new Dictionary<string, object>();
                context.Schema.ExtensionData["x-enum-varnames"] = context.Schema.EnumerationNames.ToArray();
            }
        }
    }

    /// <summary>
    /// The types that a type names with [KnownType] get their schemas too
    /// </summary>
    public class KnowTypesSchemaProcessor : ISchemaProcessor
    {
        public void Process(SchemaProcessorContext context)
        {
            // The Where drops attributes that give no Type and types that already have a schema,
            // so each known type is generated once.
            foreach (var known in context.Type.GetCustomAttributes<KnownTypeAttribute>().Select(a => a.Type).Where(t => t != null && !context.Resolver.HasSchema(t, false)))
            {
                context.Generator.GenerateWithReference<JsonSchema>(known.ToContextualType(), context.Resolver);
            }
        }
    }

    /// <summary>
    /// A property whose value may be null is optional
    /// </summary>
    public class OptionalParameterProcessor : ISchemaProcessor
    {
        public void Process(SchemaProcessorContext context)
        {
            // Whether a property counts as nullable depends on the configured SchemaType; ToList
            // collects the properties before any required entry is removed.
            foreach (var property in context.Schema.Properties.Where(p => p.Value.IsNullable(context.Settings.SchemaType)).ToList())
            {
                context.Schema.RequiredProperties.Remove(property.Key);
            }
        }
    }
}
