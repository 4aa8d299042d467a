// Starts the replacement of the DORVEFEN web API (DorvefenServer) on the URL of the setting ALARMCLOCK_API_URL
// (default http://localhost:5080/) until Ctrl+C.
using System;
using System.Threading;

namespace AlarmClock.Server
{
    public static class Program
    {
        public static void Main()
        {
            var url = Environment.GetEnvironmentVariable("ALARMCLOCK_API_URL");
            if (string.IsNullOrWhiteSpace(url))
                url = "http://localhost:5080/";
            var server = new DorvefenServer();
            server.Start(url);
            Console.WriteLine("DORVEFEN API replacement listening on " + url + " with " + server.DataFile + "; Ctrl+C stops it.");
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            stopped.WaitOne();
            server.Stop();
        }
    }
}
