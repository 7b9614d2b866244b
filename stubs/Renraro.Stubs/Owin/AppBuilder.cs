// Stand-in for the packages Owin, Microsoft.Owin (Map) and Microsoft.Owin.Host.SystemWeb, which NuGet does not serve here:
// OwinHttpModule (registered in Web.config) reads the appSetting owin:AppStartup, calls its Configuration(IAppBuilder) once and
// passes each request under a mapped path to the handlers registered there, in their order, until one ends it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>The path whose requests the handlers of this builder get</summary>
        string PathBase { get; }

        /// <summary>Adds a handler of the requests under PathBase: it gets the rest of the path and answers true when it has ended the request</summary>
        IAppBuilder Use(Func<HttpContext, string, bool> handler);
    }

    public static class MapExtensions
    {
        public static IAppBuilder Map(this IAppBuilder app, string pathMatch, Action<IAppBuilder> configuration)
        {
            configuration(new AppBuilder(app.PathBase + pathMatch, ((AppBuilder)app).Handlers));
            return app;
        }
    }

    internal class AppBuilder : IAppBuilder
    {
        public AppBuilder(string pathBase, List<(string PathBase, Func<HttpContext, string, bool> Handler)> handlers)
        {
            PathBase = pathBase;
            Handlers = handlers;
        }

        public string PathBase { get; }

        public List<(string PathBase, Func<HttpContext, string, bool> Handler)> Handlers { get; }

        public IAppBuilder Use(Func<HttpContext, string, bool> handler)
        {
            Handlers.Add((PathBase, handler));
            return this;
        }

        public bool Handle(HttpContext context)
        {
            var path = context.Request.Path;
            foreach (var (pathBase, handler) in Handlers)
            {
                if (path.StartsWith(pathBase, StringComparison.OrdinalIgnoreCase) && (path.Length == pathBase.Length || path[pathBase.Length] == '/')
                    && handler(context, path.Substring(pathBase.Length)))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class OwinHttpModule : IHttpModule
    {
        private static readonly Lazy<AppBuilder> app = new Lazy<AppBuilder>(() =>
        {
            var builder = new AppBuilder("", new List<(string, Func<HttpContext, string, bool>)>());
            var startup = Type.GetType(ConfigurationManager.AppSettings["owin:AppStartup"], true);
            startup.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup), new object[] { builder });
            return builder;
        });

        public void Init(HttpApplication context)
        {
            context.BeginRequest += (sender, e) =>
            {
                var application = (HttpApplication)sender;
                if (app.Value.Handle(application.Context))
                {
                    application.CompleteRequest();
                }
            };
        }

        public void Dispose()
        {
        }
    }
}
