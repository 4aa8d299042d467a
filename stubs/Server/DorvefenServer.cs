// Replaces the DORVEFEN web API that the app calls: sign-in and sign-out (api/account/...), the remote content
// list (api/alarm/getalarms), and the content files and thumbnails that the list names. Users and content
// items come from ServerData.json beside the program, re-read on each request; files from its content folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlarmClock.Server
{
    public class DorvefenServer
    {
        private const string AlarmRequestHeader = "X-DORVEFENAlarm-Request";
        private const string AlarmRequestIdentifier = "com.ddpalarm.request";
        private const string Everyone = "Everyone";
        private const string Expired = "Expired";

        private readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();
        private HttpListener _listener;
        private string _baseUrl;
        private string _basePath;

        public string DataFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "ServerData.json");

        public void Start(string url)
        {
            _baseUrl = url.EndsWith("/") ? url : url + "/";
            _basePath = new Uri(_baseUrl).AbsolutePath;
            _listener = new HttpListener();
            _listener.Prefixes.Add(_baseUrl);
            _listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath.Substring(_basePath.Length);
                var route = request.HttpMethod + " " + path.ToLowerInvariant();
                if (route == "POST api/account/mobilelogin")
                    Login(request, response);
                else if (route == "POST api/account/logout")
                    Logout(request, response);
                else if (route == "GET api/alarm/getalarms")
                    GetAlarms(request, response);
                else if (request.HttpMethod == "GET" && path.StartsWith("content/"))
                    SendFile(Path.Combine(AppContext.BaseDirectory, Uri.UnescapeDataString(path)), response);
                else
                    response.StatusCode = (int)HttpStatusCode.NotFound;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            response.Close();
        }

        private void Login(HttpListenerRequest request, HttpListenerResponse response)
        {
            JObject body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = JObject.Parse(reader.ReadToEnd());
            }
            var userName = (string)body["username"];
            var password = (string)body["password"];
            var user = ReadData().Users.FirstOrDefault(u =>
                string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase) && u.Password == password);
            if (user == null)
            {
                SendJson(response, new { Reason = "Invalid user name or password", UserName = userName, IsLoggedIn = false, Roles = new string[0] });
                return;
            }
            var cookieName = (string)body["cookieName"];
            var token = Guid.NewGuid().ToString("N");
            _sessions[token] = new Session { CookieName = cookieName, UserId = user.Id };
            response.AppendHeader("Set-Cookie", cookieName + "=" + token + "; path=/");
            SendJson(response, new
            {
                user.UserName,
                user.Nickname,
                user.Email,
                user.Age,
                Roles = new[] { user.RoleType },
                IsLoggedIn = true,
                IsAuhenticated = true,
                IsLockedOut = false,
                AuthenticationType = (string)body["authenticationType"],
                LastPasswordChanged = (DateTime?)null,
                user.CreatedOn,
                UserId = user.Id,
                UserRoleType = user.RoleType
            });
        }

        private void Logout(HttpListenerRequest request, HttpListenerResponse response)
        {
            foreach (Cookie cookie in request.Cookies)
            {
                if (FindSession(cookie) != null)
                    _sessions.TryRemove(cookie.Value, out _);
            }
        }

        private void GetAlarms(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.Headers[AlarmRequestHeader] != AlarmRequestIdentifier)
            {
                response.StatusCode = (int)HttpStatusCode.BadRequest;
                return;
            }
            var data = ReadData();
            var signedIn = false;
            if (request.Cookies.Count > 0)
            {
                var session = request.Cookies.Cast<Cookie>().Select(FindSession).FirstOrDefault(s => s != null);
                var user = session == null ? null : data.Users.FirstOrDefault(u => u.Id == session.UserId);
                if (user == null || user.RoleType == Expired)
                {
                    response.StatusCode = (int)HttpStatusCode.ExpectationFailed;
                    return;
                }
                signedIn = true;
            }
            var content = data.Content.Where(c => signedIn || (string)c["UserTypeName"] == Everyone).ToList();
            foreach (var item in content)
            {
                foreach (var name in new[] { "MobileContentUrl", "LowVideoUrl", "ActualVideoUrl" })
                {
                    if (!string.IsNullOrEmpty((string)item[name]))
                        item[name] = _baseUrl + ((string)item[name]).TrimStart('/');
                }
            }
            SendJson(response, content);
        }

        private Session FindSession(Cookie cookie)
        {
            Session session;
            return _sessions.TryGetValue(cookie.Value, out session) && session.CookieName == cookie.Name ? session : null;
        }

        private ServerData ReadData()
        {
            return JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(DataFile));
        }

        private static void SendFile(string fileName, HttpListenerResponse response)
        {
            if (!File.Exists(fileName))
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }
            var bytes = File.ReadAllBytes(fileName);
            response.ContentType = fileName.EndsWith(".png") ? "image/png" : "application/octet-stream";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void SendJson(HttpListenerResponse response, object value)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private class Session
        {
            public string CookieName { get; set; }

            public int UserId { get; set; }
        }

        private class ServerData
        {
            public List<User> Users { get; set; }

            public List<JObject> Content { get; set; }
        }

        private class User
        {
            public int Id { get; set; }

            public string UserName { get; set; }

            public string Password { get; set; }

            public string Email { get; set; }

            public string Nickname { get; set; }

            public int? Age { get; set; }

            public string RoleType { get; set; }

            public DateTime CreatedOn { get; set; }
        }
    }
}
