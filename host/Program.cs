// The short example that does Android's part: starts the app's launcher activity on the Android stand-in, then
// takes one command a line from standard input and prints the screen after each. It holds no app logic.
using System;
using System.Globalization;
using System.Linq;
using Android.Views;
using Android.Widget;
using AlarmClock.Droid;
using StandIn;

class Program
{
    // A person's pace: what the app started in the background settles before the screen is printed
    const double Pace = 0.5;

    static void Main()
    {
        Device.Start(typeof(SplashScreen));
        Device.Pump(Pace);
        Console.Write(Device.Screen());
        string line;
        while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
        {
            try
            {
                Run(line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries), line);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
            Device.Pump(Pace);
            Console.Write(Device.Screen());
            lock (Device.Toasts)
                Device.Toasts.Clear();
            Device.Opened.Clear();
        }
    }

    static void Run(string[] w, string line)
    {
        string id = w.ElementAtOrDefault(1), value = w.ElementAtOrDefault(2);
        switch (w.FirstOrDefault())
        {
            case "screen": break;
            case "tap": Device.Tap(Find(id)); break;
            case "type": ((EditText)Find(id)).Text = value ?? ""; break;
            case "check": ((CompoundButton)Find(id)).Checked = value == "on"; break;
            case "seek": Device.Seek((SeekBar)Find(id), int.Parse(value)); break;
            case "item": Device.Tap(((ViewGroup)Find(id)).GetChildAt(int.Parse(value))); break;
            case "dialog": Device.Answer(Device.Dialogs.Last(), line.Substring("dialog".Length).Trim()); break;
            case "notification": Device.Open(Device.Notifications[int.Parse(id)]); break;
            case "doubletap": Device.DoubleTap(); break;
            case "turn": Device.Turn(Find(id), double.Parse(value, CultureInfo.InvariantCulture)); break;
            case "back": Device.Back(); break;
            case "wait": Device.Pump(double.Parse(id, CultureInfo.InvariantCulture)); break;
            default: Console.WriteLine("commands: screen, tap ID, type ID TEXT, check ID on|off, seek ID N, item ID N, dialog ANSWER, notification N, doubletap, turn ID DEGREES, back, wait SECONDS, quit"); break;
        }
    }

    static View Find(string id) => Device.Find(id) ?? throw new ArgumentException("no view " + id + " on the screen");
}
