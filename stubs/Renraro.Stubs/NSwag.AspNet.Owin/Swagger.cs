// Stand-in for the packages NSwag.AspNet.Owin and NSwag.Generation.WebApi, which NuGet does not serve here: UseSwaggerUi serves at
// /swagger a plain page of the operations and at /swagger/v1/swagger.json the OpenAPI document of the Web API controllers, built from
// their [Route] (else DefaultUrlTemplate) and Http* attributes with NSwag.Generation, run through the configured processors, then PostProcess.
using Namotion.Reflection;
using NJsonSchema;
using NSwag.Annotations;
using NSwag.Generation;
using NSwag.Generation.Processors.Contexts;
using NSwag.Generation.WebApi;
using Owin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace NSwag.Generation.WebApi
{
    public class WebApiOpenApiDocumentGeneratorSettings : OpenApiDocumentGeneratorSettings
    {
        /// <summary>The route of an action without a [Route] attribute</summary>
        public string DefaultUrlTemplate { get; set; } = "api/{controller}/{id}";
    }

    public class WebApiOpenApiDocumentGenerator
    {
        private readonly WebApiOpenApiDocumentGeneratorSettings settings;

        public WebApiOpenApiDocumentGenerator(WebApiOpenApiDocumentGeneratorSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// An operation per route and HTTP method of each action: path and query parameters and the responses of its
        /// SwaggerResponse attributes (else 200 with its result); bodies and the rest are the processors' work
        /// </summary>
        public OpenApiDocument GenerateForControllers(IEnumerable<Type> controllerTypes)
        {
            var document = new OpenApiDocument { SchemaType = settings.SchemaSettings.SchemaType };
            document.Info.Title = settings.Title;
            var resolver = new OpenApiSchemaResolver(document, settings.SchemaSettings);
            var generator = new OpenApiDocumentGenerator(settings, resolver);
            JsonSchema schema(Type type) => type == null || type == typeof(void) ? null
                : generator.SchemaGenerator.GenerateWithReferenceAndNullability<JsonSchema>(type.ToContextualType(), false, resolver);
            var operations = new List<(OpenApiOperationDescription Description, Type Controller, MethodInfo Method)>();
            foreach (var controller in controllerTypes)
            {
                // Every public instance method declared on an ApiController subclass is listed
                // unless it has OpenApiIgnore; a [NonAction] method, which Web API never routes
                // to, is listed here too.
                foreach (var method in controller.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => !m.IsSpecialName
                    && typeof(ApiController).IsAssignableFrom(m.DeclaringType) && m.DeclaringType != typeof(ApiController) && m.GetCustomAttribute<OpenApiIgnoreAttribute>() == null))
                {
                    // Only the method's own [Route] template is read: a controller's
                    // [RoutePrefix], which Web API puts in front of that template, is left out of
                    // the path here.
                    var template = method.GetCustomAttribute<RouteAttribute>()?.Template ?? settings.DefaultUrlTemplate.Replace("{controller}", controller.Name.Replace("Controller", ""));
                    var path = "/" + Regex.Replace(template, @"\{(\w+)(:[^}?]*)?\??\}", "{$1}");
                    var operation = new OpenApiOperation();
                    foreach (var parameter in method.GetParameters().Where(p => p.ParameterType != typeof(CancellationToken)))
                    {
                        var inPath = path.Contains("{" + parameter.Name + "}");
                        if (inPath || isSimple(parameter.ParameterType))
                        {
                            var added = generator.CreatePrimitiveParameter(parameter.Name, parameter.ToContextualParameter());
                            added.Kind = inPath ? OpenApiParameterKind.Path : OpenApiParameterKind.Query;
                            added.IsRequired = inPath || (!parameter.HasDefaultValue && Nullable.GetUnderlyingType(parameter.ParameterType) == null && parameter.ParameterType.IsValueType);
                            operation.Parameters.Add(added);
                        }
                    }
                    var result = method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>) ? method.ReturnType.GetGenericArguments()[0] : method.ReturnType;
                    // the web project compiles its own SwaggerResponseAttribute (see its stand-in), so it is found by name
                    foreach (dynamic response in method.GetCustomAttributes(true).Concat(controller.GetCustomAttributes(true)).Where(a => a.GetType().FullName == "NSwag.Annotations.SwaggerResponseAttribute"))
                    {
                        string status = response.StatusCode;
                        if (!operation.Responses.ContainsKey(status))
                        {
                            operation.Responses[status] = new OpenApiResponse { Description = ((HttpStatusCode)int.Parse(status)).ToString(), Schema = schema((Type)response.Type) };
                        }
                    }
                    if (!operation.Responses.ContainsKey("200"))
                    {
                        var typed = !typeof(System.Net.Http.HttpResponseMessage).IsAssignableFrom(result) && !typeof(IHttpActionResult).IsAssignableFrom(result) && result != typeof(Task);
                        operation.Responses["200"] = new OpenApiResponse { Description = "OK", Schema = typed ? schema(result) : null };
                    }
                    // An action with no Http* attribute is described as post here, even where Web
                    // API routes it by its name prefix, such as GET for a method whose name starts
                    // with Get.
                    var httpMethod = method.GetCustomAttributes().OfType<IActionHttpMethodProvider>().SelectMany(a => a.HttpMethods).FirstOrDefault()?.Method.ToLowerInvariant() ?? "post";
                    operations.Add((new OpenApiOperationDescription { Path = path, Method = httpMethod, Operation = operation }, controller, method));
                }
            }
            var descriptions = operations.Select(o => o.Description).ToList();
            foreach (var (description, controller, method) in operations)
            {
                var context = new OperationProcessorContext(document, description, controller, method, generator, resolver, settings, descriptions);
                if (settings.OperationProcessors.All(processor => processor.Process(context)))
                {
                    if (!document.Paths.TryGetValue(description.Path, out var item))
                    {
                        document.Paths[description.Path] = item = new OpenApiPathItem();
                    }
                    item[description.Method] = description.Operation;
                }
            }
            return document;
        }

        /// <summary>
        /// Whether a parameter of the type is read from the query (a value, a string or a list of them)
        /// </summary>
        private static bool isSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? (type.IsArray ? type.GetElementType() : type);
            return type.IsPrimitive || type.IsEnum || new[] { typeof(string), typeof(decimal), typeof(Guid), typeof(DateTime), typeof(DateTimeOffset) }.Contains(type);
        }
    }
}

namespace NSwag.AspNet.Owin
{
    public class SwaggerUiSettings<T> where T : OpenApiDocumentGeneratorSettings, new()
    {
        public T GeneratorSettings { get; } = new T();

        public Action<OpenApiDocument> PostProcess { get; set; }

        /// <summary>"alpha" lists the tags of the page by name, else in the document's order</summary>
        public string TagsSorter { get; set; }

        /// <summary>"alpha" lists the operations of a tag by path, else in the document's order</summary>
        public string OperationsSorter { get; set; }
    }

    public static class SwaggerExtensions
    {
        public static IAppBuilder UseSwaggerUi(this IAppBuilder app, Assembly webApiAssembly, Action<SwaggerUiSettings<WebApiOpenApiDocumentGeneratorSettings>> configure)
        {
            var settings = new SwaggerUiSettings<WebApiOpenApiDocumentGeneratorSettings>();
            configure(settings);
            var json = new Lazy<string>(() =>
            {
                var document = new WebApiOpenApiDocumentGenerator(settings.GeneratorSettings)
                    .GenerateForControllers(webApiAssembly.GetExportedTypes().Where(t => typeof(ApiController).IsAssignableFrom(t) && !t.IsAbstract));
                settings.PostProcess?.Invoke(document);
                return document.ToJson();
            });
            return app.Map("/swagger", swagger => swagger.Use((context, path) =>
            {
                var isDocument = path == "/v1/swagger.json";
                if (!isDocument && path != "" && path != "/" && path != "/index.html")
                {
                    return false;
                }
                context.Response.ContentType = isDocument ? "application/json" : "text/html";
                context.Response.Write(isDocument ? json.Value : page.Replace("TAGS_SORTER", settings.TagsSorter).Replace("OPERATIONS_SORTER", settings.OperationsSorter)
                    .Replace("TITLE", WebUtility.HtmlEncode(settings.GeneratorSettings.Title)));
                return true;
            }));
        }

        private const string page = @"<!DOCTYPE html><html><head><meta charset='utf-8'><title>TITLE</title></head><body><h1>TITLE</h1><div id='operations'></div>
<script>
fetch('/swagger/v1/swagger.json').then(r => r.json()).then(doc => {
  const byTag = {};
  for (const [path, item] of Object.entries(doc.paths))
    for (const [method, op] of Object.entries(item))
      for (const tag of op.tags || ['']) (byTag[tag] = byTag[tag] || []).push({ path, method, op });
  const tags = Object.keys(byTag);
  if ('TAGS_SORTER' === 'alpha') tags.sort();
  document.getElementById('operations').innerHTML = tags.map(tag => {
    const ops = byTag[tag];
    if ('OPERATIONS_SORTER' === 'alpha') ops.sort((a, b) => a.path.localeCompare(b.path));
    return '<h2>' + tag + '</h2><ul>' + ops.map(o => '<li><b>' + o.method.toUpperCase() + '</b> ' + o.path + ' <i>' + (o.op.operationId || '') + '</i></li>').join('') + '</ul>';
  }).join('');
});
</script></body></html>";
    }
}
