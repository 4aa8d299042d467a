// Stand-in for the Java types of Mono.Android that the app uses (Java.Lang, Java.IO, Java.Net, Java.Util):
// objects are plain .NET objects, files are paths, URL connections are real HTTP GETs.
using System;
using System.Net.Http;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Class Class => new Class(GetType());

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public sealed class Class
    {
        internal readonly Type Type;

        internal Class(Type type)
        {
            Type = type;
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null) : base(message)
        {
        }
    }

    public class IllegalStateException : Throwable
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }

    public class IOException : Java.Lang.Throwable
    {
        public IOException(string message = null) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        private readonly string url;

        public URL(string url)
        {
            this.url = url;
        }

        public URLConnection OpenConnection() => new HttpURLConnection(url);
    }

    public class URLConnection : Java.Lang.Object
    {
        private readonly string url;
        private protected HttpResponseMessage response;

        internal URLConnection(string url)
        {
            this.url = url;
        }

        public bool DoInput { get; set; }

        public void Connect()
        {
            StandIn.Device.Network();
            response = new HttpClient().GetAsync(url).Result;
            // Throws at Connect on a failing status, where Java throws only when the input stream
            // is read.
            if (!response.IsSuccessStatusCode)
                throw new Java.IO.FileNotFoundException(url);
        }

        /// <summary>
        /// Reading this before Connect fails here, while Java connects implicitly.
        /// </summary>
        public System.IO.Stream InputStream => response.Content.ReadAsStreamAsync().Result;
    }

    public class HttpURLConnection : URLConnection
    {
        internal HttpURLConnection(string url) : base(url)
        {
        }

        public void Disconnect() => response?.Dispose();
    }
}

namespace Java.Util
{
    internal static class Namespace
    {
    }
}
