// Stand-in for the public template repository server and the latest-version address, which the
// program reaches through OSOT.CloudTemplate.CloudTemplateRepositoryImpl and
// WebServices.VersionManager. An HTTP server on 127.0.0.1 that keeps its state in a folder:
//   templates/<id>.xml    the templates (an .xml put there by hand is listed too)
//   templates/<id>.json   the author key's hash and the certified flag, from the first publish
//   likes.json            the ids of the clients that like each template
//   version.txt           the text the version address answers
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;

namespace TemplateRepository
{
    public sealed class RepositoryServer : IDisposable
    {
        private static readonly Regex SafeId = new Regex("^[A-Za-z0-9_-]+$");

        private readonly string folder;
        private readonly string templates;
        private readonly int requestedPort;
        private HttpListener listener;
        private Thread thread;

        /// <param name="folder">Where the state is kept (created when missing).</param>
        /// <param name="port">The port on 127.0.0.1; 0 takes a free one.</param>
        public RepositoryServer(string folder, int port = 0)
        {
            this.folder = folder;
            templates = Path.Combine(folder, "templates");
            requestedPort = port;
            Directory.CreateDirectory(templates);
        }

        /// <summary>The repository URL, for example http://127.0.0.1:41234/.</summary>
        public string Url { get; private set; }

        /// <summary>The version address.</summary>
        public string VersionUrl => Url + "version";

        public void Start()
        {
            int port = requestedPort != 0 ? requestedPort : FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "TemplateRepository" };
            thread.Start();
        }

        public void Dispose()
        {
            if (listener != null)
            {
                listener.Close();
                thread.Join(5000);
                listener = null;
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }

                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    try
                    {
                        Reply(context, 500, "text/plain", ex.Message);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string client = request.Headers["X-Client-Id"] ?? string.Empty;
            string method = request.HttpMethod;

            if (parts.Length == 1 && parts[0] == "version" && method == "GET")
            {
                string versionFile = Path.Combine(folder, "version.txt");
                if (File.Exists(versionFile))
                {
                    Reply(context, 200, "text/plain", File.ReadAllText(versionFile));
                }
                else
                {
                    Reply(context, 404, "text/plain", "no version");
                }
            }
            else if (parts.Length == 1 && parts[0] == "repositories" && method == "GET")
            {
                Json(context, new[] { Url });
            }
            else if (parts.Length == 1 && parts[0] == "likes" && method == "GET")
            {
                Json(context, ReadLikes().Where(l => l.Value.Contains(client)).Select(l => l.Key).ToList());
            }
            else if (parts.Length == 1 && parts[0] == "templates" && method == "GET")
            {
                Json(context, List());
            }
            else if (parts.Length == 1 && parts[0] == "templates" && method == "POST")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                Json(context, new { Result = Publish(JsonConvert.DeserializeObject<PublishedTemplate>(body)) });
            }
            else if (parts.Length >= 2 && parts.Length <= 3 && parts[0] == "templates")
            {
                string id = parts[1];
                string file = TemplateFile(id);
                if (file == null || !File.Exists(file))
                {
                    Reply(context, 404, "text/plain", "no template " + id);
                }
                else if (parts.Length == 2 && method == "GET")
                {
                    Reply(context, 200, "text/xml", File.ReadAllText(file));
                }
                else if (parts[2] == "changelog" && method == "GET")
                {
                    var doc = new XmlDocument();
                    doc.Load(file);
                    XmlNode changeLog = doc.SelectSingleNode("sequence//changeLog");
                    Reply(context, 200, "text/xml", changeLog != null ? changeLog.OuterXml : "<changeLog />");
                }
                else if (parts[2] == "like" && (method == "POST" || method == "DELETE"))
                {
                    SetLike(id, client, method == "POST");
                    Json(context, new { Ok = true });
                }
                else
                {
                    Reply(context, 405, "text/plain", method + " " + request.Url.AbsolutePath);
                }
            }
            else
            {
                Reply(context, 404, "text/plain", request.Url.AbsolutePath);
            }
        }

        private string TemplateFile(string id)
        {
            return id != null && SafeId.IsMatch(id) ? Path.Combine(templates, id + ".xml") : null;
        }

        private List<object> List()
        {
            Dictionary<string, List<string>> likes = ReadLikes();
            var list = new List<object>();
            foreach (string file in Directory.GetFiles(templates, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                string id = Path.GetFileNameWithoutExtension(file);
                var doc = new XmlDocument();
                doc.Load(file);
                XmlElement sequence = doc.DocumentElement;
                Meta meta = ReadMeta(id);
                list.Add(new
                {
                    Id = id,
                    Publisher = 1,
                    Name = sequence.GetAttribute("name"),
                    Description = sequence.GetAttribute("description"),
                    Author = sequence.GetAttribute("author"),
                    Version = sequence.GetAttribute("version"),
                    Certified = meta != null && meta.Certified,
                    Likes = likes.TryGetValue(id, out List<string> clients) ? clients.Count : 0,
                });
            }
            return list;
        }

        /// <summary>
        /// Publishes a new template or updates one: 1 done, 2 the author key differs from the one
        /// the first publish set (or the template came with none), 0 anything else wrong.
        /// </summary>
        private int Publish(PublishedTemplate template)
        {
            string file = template == null ? null : TemplateFile(template.Id);
            if (file == null || string.IsNullOrEmpty(template.AuthorKey) || string.IsNullOrEmpty(template.Content))
            {
                return 0;
            }

            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(template.Content);
            }
            catch (XmlException)
            {
                return 0;
            }
            XmlNode sequence = doc.SelectSingleNode("sequence");
            if (sequence == null || ((XmlElement)sequence).GetAttribute("uid") != template.Id)
            {
                return 0;
            }

            string keyHash = Hash(template.AuthorKey);
            if (File.Exists(file))
            {
                Meta meta = ReadMeta(template.Id);
                if (meta == null || meta.KeyHash != keyHash)
                {
                    return 2;
                }
            }

            File.WriteAllText(file, template.Content);
            File.WriteAllText(MetaFile(template.Id), JsonConvert.SerializeObject(new Meta { KeyHash = keyHash, Certified = template.Certified }));
            return 1;
        }

        private void SetLike(string id, string client, bool like)
        {
            Dictionary<string, List<string>> likes = ReadLikes();
            if (!likes.TryGetValue(id, out List<string> clients))
            {
                likes[id] = clients = new List<string>();
            }
            clients.Remove(client);
            if (like)
            {
                clients.Add(client);
            }
            File.WriteAllText(Path.Combine(folder, "likes.json"), JsonConvert.SerializeObject(likes));
        }

        private Dictionary<string, List<string>> ReadLikes()
        {
            string file = Path.Combine(folder, "likes.json");
            return File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(File.ReadAllText(file))
                : new Dictionary<string, List<string>>();
        }

        private string MetaFile(string id)
        {
            return Path.Combine(templates, id + ".json");
        }

        private Meta ReadMeta(string id)
        {
            string file = MetaFile(id);
            return File.Exists(file) ? JsonConvert.DeserializeObject<Meta>(File.ReadAllText(file)) : null;
        }

        private static string Hash(string key)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(key))).Replace("-", string.Empty);
            }
        }

        private static void Json(HttpListenerContext context, object value)
        {
            Reply(context, 200, "application/json", JsonConvert.SerializeObject(value));
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private class PublishedTemplate
        {
            public string Id { get; set; }
            public string Content { get; set; }
            public string AuthorKey { get; set; }
            public bool Certified { get; set; }
        }

        private class Meta
        {
            public string KeyHash { get; set; }
            public bool Certified { get; set; }
        }
    }
}
