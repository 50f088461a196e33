/*
 * Stands in for the media server's plug-in SDK: the HTTP client contract, the plug-in base class
 * and the application paths that the server hands to plug-ins.
 */
using MediaBrowser.Model.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MediaBrowser.Common.Net
{
    public interface IHttpClient
    {
        Task<HttpResponseInfo> SendAsync(HttpRequestOptions options, string httpMethod);

        Task<HttpResponseInfo> GetResponse(HttpRequestOptions options);
    }

    public class HttpRequestOptions
    {
        public string Url { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public Dictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string RequestContentType { get; set; }
        public ReadOnlyMemory<char> RequestContent { get; set; }
        public bool BufferContent { get; set; } = true;
    }

    /// <summary>
    /// Owns the response body; disposing it disposes the body.
    /// </summary>
    public class HttpResponseInfo : IDisposable
    {
        public Stream Content { get; set; }

        public void Dispose()
        {
            Content?.Dispose();
        }
    }
}

namespace MediaBrowser.Common.Plugins
{
    public abstract class BasePlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
    }

    public interface IHasThumbImage
    {
        Stream GetThumbImage();

        ImageFormat ThumbImageFormat { get; }
    }
}

namespace MediaBrowser.Common.Configuration
{
    public interface IApplicationPaths
    {
        string CachePath { get; }
    }
}
