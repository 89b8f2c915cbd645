using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace OSOT.CloudTemplate
{
    /// <summary>
    /// The client of one public template repository, over HTTP with plain JSON. Paths are
    /// relative to the repository URL:
    ///   GET    templates                  the templates, as TemplateInfo without Content and AuthorKey
    ///   POST   templates                  a TemplateInfo with Content and AuthorKey: {"Result": 0 failed, 1 done, 2 wrong author key}
    ///   GET    templates/{id}             the template XML (404: no such template)
    ///   GET    templates/{id}/changelog   the template's changeLog element (404: no such template)
    ///   POST   templates/{id}/like        {"Ok": true}; DELETE takes the like back (404: no such template)
    ///   GET    likes                      the ids this client likes
    ///   GET    repositories               the repository URLs the repository knows
    /// Likes are kept per client, named by the X-Client-Id header. A repository that cannot be
    /// reached or answers with an error throws, so that PublicTemplateManager tries the next one.
    /// </summary>
    public class CloudTemplateRepositoryImpl : ICloudTemplateRepository
    {
        private const int TimeoutMs = 15000;

        private readonly Uri baseUri;

        public CloudTemplateRepositoryImpl(string repositoryUrl)
        {
            baseUri = new Uri(repositoryUrl.TrimEnd('/') + "/");
        }

        public List<TemplateInfo> List(ListFilter filter)
        {
            return JsonConvert.DeserializeObject<List<TemplateInfo>>(Send("GET", "templates", null, false));
        }

        public int Update(TemplateInfo t)
        {
            return JsonConvert.DeserializeObject<Answer>(Send("POST", "templates", JsonConvert.SerializeObject(t), false)).Result;
        }

        public string Download(string id)
        {
            return Send("GET", TemplatePath(id), null, true);
        }

        public bool Like(string id)
        {
            return JsonConvert.DeserializeObject<Answer>(Send("POST", TemplatePath(id) + "/like", string.Empty, false)).Ok;
        }

        public bool Unlike(string id)
        {
            return JsonConvert.DeserializeObject<Answer>(Send("DELETE", TemplatePath(id) + "/like", null, false)).Ok;
        }

        public List<string> GetLikedIds()
        {
            return JsonConvert.DeserializeObject<List<string>>(Send("GET", "likes", null, false));
        }

        public List<string> GetRepositories()
        {
            return JsonConvert.DeserializeObject<List<string>>(Send("GET", "repositories", null, false));
        }

        public string GetChangeLog(string id)
        {
            return Send("GET", TemplatePath(id) + "/changelog", null, true);
        }

        private static string TemplatePath(string id)
        {
            return "templates/" + Uri.EscapeDataString(id ?? string.Empty);
        }

        /// <summary>
        /// Sends one request and returns the answer's text; null for a 404 when notFoundIsNull.
        /// </summary>
        private string Send(string method, string path, string body, bool notFoundIsNull)
        {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(baseUri, path));
            request.Method = method;
            request.Timeout = TimeoutMs;
            request.ReadWriteTimeout = TimeoutMs;
            request.Headers["X-Client-Id"] = Environment.MachineName + "\\" + Environment.UserName;
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex) when (notFoundIsNull && (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                ex.Response.Dispose();
                return null;
            }
        }

        private class Answer
        {
            public int Result { get; set; }
            public bool Ok { get; set; }
        }
    }
}
