/*
 * Registers the plugin with the server under a fixed id, name and description, and supplies its
 * thumbnail from an embedded PNG.
 */
using MediaBrowser.Common.Plugins;
using MediaBrowser.Model.Drawing;
using System.IO;

namespace Tvdb
{
    public class Plugin : BasePlugin, IHasThumbImage
    {
        private System.Guid _id = new System.Guid("7FB7FF5E-5407-4F74-8990-B7AA643085D2");
        public override System.Guid Id => _id;

        public override string Name => StaticName;

        public static string StaticName => "TheTVDB";

        public override string Description => "Tvdb metadata for Tv shows";

        public Stream GetThumbImage()
        {
            var type = GetType();

            // The resource name comes from the runtime type's namespace, so the PNG must be
            // embedded as thumb.png under it; the caller owns the returned stream.
            return type.Assembly.GetManifestResourceStream(type.Namespace + ".thumb.png");
        }

        public ImageFormat ThumbImageFormat => ImageFormat.Png;
    }
}
