// Stand-in for the content API's client library (melteno.sdk) and for the content server behind it,
// neither of which can be had. It answers from local data: the base URI is a file: URI of a folder
// that holds one JSON document a site id ({siteId}.json). Only the members that the site calls.
namespace melteno.sdk
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using melteno.sdk.Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public interface IW4uapi : IDisposable
    {
        WebsitePageTreeOperations WebsitePageTree { get; }
        WebsitePageOperations WebsitePage { get; }
        WebsiteCollectionConfigOperations WebsiteCollectionConfig { get; }
        WebsiteCollectionsPagesOperations WebsiteCollectionsPages { get; }
    }

    public class W4uapi : IW4uapi
    {
        private readonly string folder;
        private readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new TypeNameConverter<FieldDto>(FieldTypes.Fields), new TypeNameConverter<FieldConfigDto>(FieldTypes.FieldConfigs) }
        });

        public W4uapi(Uri baseUri)
        {
            if (!baseUri.IsFile)
                throw new ArgumentException("The stand-in reads a file: URI only.", nameof(baseUri));
            folder = baseUri.LocalPath;
            WebsitePageTree = new WebsitePageTreeOperations(this);
            WebsitePage = new WebsitePageOperations(this);
            WebsiteCollectionConfig = new WebsiteCollectionConfigOperations(this);
            WebsiteCollectionsPages = new WebsiteCollectionsPagesOperations(this);
        }

        public WebsitePageTreeOperations WebsitePageTree { get; }
        public WebsitePageOperations WebsitePage { get; }
        public WebsiteCollectionConfigOperations WebsiteCollectionConfig { get; }
        public WebsiteCollectionsPagesOperations WebsiteCollectionsPages { get; }

        internal JObject Site(string siteId)
        {
            var file = Path.Combine(folder, (siteId ?? string.Empty) + ".json");
            if (string.IsNullOrEmpty(siteId) || siteId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(file))
                throw new KeyNotFoundException($"Unknown site '{siteId}'.");
            // Date strings stay strings, so a date field keeps the text that the document holds.
            using (var reader = new JsonTextReader(File.OpenText(file)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        internal T Read<T>(JToken token)
        {
            return token == null ? default(T) : token.ToObject<T>(serializer);
        }

        public void Dispose()
        {
        }
    }

    public class WebsitePageTreeOperations
    {
        private readonly W4uapi client;

        internal WebsitePageTreeOperations(W4uapi client) { this.client = client; }

        public PageTreeDto Get(string siteId)
        {
            return client.Read<PageTreeDto>(client.Site(siteId)["tree"]);
        }
    }

    public class WebsitePageOperations
    {
        private readonly W4uapi client;

        internal WebsitePageOperations(W4uapi client) { this.client = client; }

        public PageDto GetPage(string siteId, int pageId)
        {
            var page = (client.Site(siteId)["pages"] ?? new JArray()).FirstOrDefault(x => (int?)x["id"] == pageId);
            if (page == null)
                throw new KeyNotFoundException($"Unknown page {pageId} in site '{siteId}'.");
            return client.Read<PageDto>(page);
        }
    }

    public class WebsiteCollectionConfigOperations
    {
        private readonly W4uapi client;

        internal WebsiteCollectionConfigOperations(W4uapi client) { this.client = client; }

        public CollectionConfigDto Get(string siteId)
        {
            return new CollectionConfigDto
            {
                Templates = client.Read<CollectionTemplateDto[]>(client.Site(siteId)["collectionTemplates"]) ?? new CollectionTemplateDto[0]
            };
        }
    }

    public class WebsiteCollectionsPagesOperations
    {
        private readonly W4uapi client;

        internal WebsiteCollectionsPagesOperations(W4uapi client) { this.client = client; }

        /// <summary>
        /// The collections whose "pageIds" list holds the page, in the document's order.
        /// </summary>
        public CollectionDto[] Get(string siteId, int pageId)
        {
            return (client.Site(siteId)["collections"] ?? new JArray())
                .Where(x => (x["pageIds"] ?? new JArray()).Any(id => (int)id == pageId))
                .Select(x => client.Read<CollectionDto>(x))
                .ToArray();
        }
    }

    /// <summary>
    /// Reads a field or a field config as the DTO class that its "type" string names.
    /// </summary>
    internal class TypeNameConverter<T> : JsonConverter
    {
        private readonly Func<string, Type> typeOf;

        public TypeNameConverter(Func<string, Type> typeOf) { this.typeOf = typeOf; }

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(T);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var json = JObject.Load(reader);
            var result = Activator.CreateInstance(typeOf((string)json["type"]));
            serializer.Populate(json.CreateReader(), result);
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
