using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace OSOT.CloudTemplate
{
    /// <summary>
    /// A public template repository reached over HTTP at its base address, in JSON: GET
    /// templates, GET templates/{id} (the template's xml), POST templates (a TemplateInfo; the
    /// answer is the PublishResult number), POST templates/{id}/like and /unlike, GET likes,
    /// GET repositories and GET templates/{id}/changelog. A failed call throws, so the caller can
    /// try the next repository.
    /// </summary>
    public class CloudTemplateRepositoryImpl : ICloudTemplateRepository
    {
        private readonly string _baseUrl;

        public CloudTemplateRepositoryImpl(string url)
        {
            _baseUrl = url.TrimEnd('/') + "/";
        }

        public List<TemplateInfo> List(ListFilter filter)
        {
            return Get<List<TemplateInfo>>("templates");
        }

        public int Update(TemplateInfo t)
        {
            return Post<int>("templates", t);
        }

        public string Download(string id)
        {
            return Get<string>("templates/" + Uri.EscapeDataString(id));
        }

        public bool Like(string id)
        {
            return Post<bool>("templates/" + Uri.EscapeDataString(id) + "/like", null);
        }

        public bool Unlike(string id)
        {
            return Post<bool>("templates/" + Uri.EscapeDataString(id) + "/unlike", null);
        }

        public List<string> GetLikedIds()
        {
            return Get<List<string>>("likes");
        }

        public List<string> GetRepositories()
        {
            return Get<List<string>>("repositories");
        }

        public string GetChangeLog(string id)
        {
            return Get<string>("templates/" + Uri.EscapeDataString(id) + "/changelog");
        }

        private T Get<T>(string path)
        {
            using (WebClient client = NewClient())
            {
                return JsonConvert.DeserializeObject<T>(client.DownloadString(_baseUrl + path));
            }
        }

        private T Post<T>(string path, object body)
        {
            using (WebClient client = NewClient())
            {
                return JsonConvert.DeserializeObject<T>(client.UploadString(_baseUrl + path, "POST", JsonConvert.SerializeObject(body)));
            }
        }

        private static WebClient NewClient()
        {
            WebClient client = new WebClient { Encoding = Encoding.UTF8 };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            return client;
        }
    }
}
