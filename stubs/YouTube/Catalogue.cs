// Stand-in for YouTube's data: the channels, playlists, videos and stream formats the
// YouTube stand-in server answers from, read from a JSON catalogue.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace YouTube.StandIn
{
    public sealed class Catalogue
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public List<CatalogueChannel> Channels { get; set; } = new List<CatalogueChannel>();
        public Dictionary<string, CatalogueFormat> Formats { get; set; } = new Dictionary<string, CatalogueFormat>();
        public List<CatalogueVideo> Videos { get; set; } = new List<CatalogueVideo>();

        public static Catalogue Load(string path)
        {
            return Parse(File.ReadAllText(path));
        }

        public static Catalogue Parse(string json)
        {
            return JsonSerializer.Deserialize<Catalogue>(json, Json);
        }

        internal CatalogueVideo Video(string id)
        {
            return Videos.FirstOrDefault(v => v.Id == id);
        }

        internal CatalogueFormat Format(int itag)
        {
            return Formats[itag.ToString(System.Globalization.CultureInfo.InvariantCulture)];
        }
    }

    public sealed class CatalogueChannel
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string UserName { get; set; }
        public string LogoUrl { get; set; }
        public string Description { get; set; }
        public List<CataloguePlaylist> Playlists { get; set; } = new List<CataloguePlaylist>();
    }

    public sealed class CataloguePlaylist
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Thumbnail { get; set; }
        public List<string> Videos { get; set; } = new List<string>();
    }

    public sealed class CatalogueVideo
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public System.DateTimeOffset UploadDate { get; set; }
        public string Duration { get; set; }
        public string Thumbnail { get; set; }
        // Format codes (itags), each described in Catalogue.Formats.
        public List<int> Streams { get; set; } = new List<int>();
    }

    public sealed class CatalogueFormat
    {
        public int Height { get; set; }
        public string Mime { get; set; }
        public string Codecs { get; set; }
        public string Quality { get; set; }
    }
}
