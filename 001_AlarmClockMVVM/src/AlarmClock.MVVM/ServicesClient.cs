/*
 * Builds an HttpClient on the configured API root whose handler keeps cookies in this instance's
 * container. A given auth cookie goes out with each request, and cookies set by responses can be
 * read back through GetAuthCookie.
 */
using System;
using System.Net;
using System.Net.Http;

namespace AlarmClock.MVVM
{
    public class ServicesClient : IDisposable
    {
        private readonly CookieContainer _cookies = new CookieContainer();

        public ServicesClient() : this(null)
        {
        }

        public ServicesClient(Cookie authCookie)
        {
            var baseAddress = new Uri(ServicesConfiguration.BaseUrl);

            if (authCookie != null)
            {
                // Only the name and value are copied, bound to the base address whatever the
                // source cookie's domain was.
                _cookies.Add(baseAddress, new Cookie(authCookie.Name, authCookie.Value));
            }

            Client = new HttpClient(new HttpClientHandler { CookieContainer = _cookies }) { BaseAddress = baseAddress };
        }

        public HttpClient Client { get; private set; }

        // The auth cookie that the response to relativeUri set
        public Cookie GetAuthCookie(string relativeUri, HttpResponseMessage response)
        {
            return _cookies.GetCookies(new Uri(Client.BaseAddress, relativeUri))[ServicesConfiguration.CookieName];
        }

        public void Dispose()
        {
            Client.Dispose();
        }
    }
}
