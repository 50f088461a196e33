/*
 * Stands in for the media server: it holds the services the server hands to plug-ins and creates
 * the plug-in's classes as the server does, finding every exported class that derives from the
 * plug-in base class or implements an interface of the SDK, and handing each constructor the
 * services it asks for. Entry points are run once they are created.
 */
using MediaBrowser.Common.Net;
using MediaBrowser.Common.Plugins;
using MediaBrowser.Controller.Plugins;
using MediaBrowser.Controller.Providers;
using MediaBrowser.Model.IO;

namespace MediaServer
{
    public class Server
    {
        private readonly List<object> _parts;

        public Server(IHttpClient httpClient, string cachePath)
        {
            FileSystem = new FileSystem();
            var config = new ServerConfigurationManager(cachePath);
            var services = new object[] { httpClient, new NewtonsoftJsonSerializer(), FileSystem, new LocalizationManager(), config, new ConsoleLogger(), new LibraryManager(), new ZipClient() };
            var sdk = typeof(IHasOrder).Assembly;

            _parts = typeof(Tvdb.Plugin).Assembly.GetExportedTypes()
                .Where(t => t.IsClass && !t.IsAbstract && (typeof(BasePlugin).IsAssignableFrom(t) || t.GetInterfaces().Any(i => i.Assembly == sdk)))
                .Select(t => t.GetConstructors().Single())
                .Select(c => c.Invoke(c.GetParameters().Select(p => services.First(p.ParameterType.IsInstanceOfType)).ToArray()))
                .ToList();

            foreach (var entryPoint in Parts<IServerEntryPoint>())
            {
                entryPoint.Run();
            }
        }

        public IFileSystem FileSystem { get; }

        /// <summary>
        /// The created parts that are of type T, as the server finds them by their interfaces.
        /// </summary>
        public IEnumerable<T> Parts<T>()
        {
            return _parts.OfType<T>();
        }

        public T Part<T>()
        {
            return Parts<T>().Single();
        }
    }
}
