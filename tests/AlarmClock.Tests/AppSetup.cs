using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using AlarmClock.Droid;
using AlarmClock.MVVM;
using StandIn;

namespace AlarmClock.Tests
{
    // The app started from its launcher on the Android stand-in, on a fresh data folder, in a new process; closed as the
    // device closes it, and its process ended
    internal sealed class AppSetup : IDisposable
    {
        private readonly string _folder = CoreSetup.NewFolder();
        private readonly int _idle;

        public AppSetup()
        {
            // The app reads its data folder from this variable, so each setup starts on an empty
            // folder.
            Environment.SetEnvironmentVariable("ALARMCLOCK_DATA", _folder);
            // The free thread-pool workers at start are the baseline that End waits to get back
            // to.
            ThreadPool.GetAvailableThreads(out _idle, out _);
            Start();
        }

        /// <summary>The app's process ends and a new one starts from the launcher.</summary>
        public void Restart()
        {
            End();
            Start();
        }

        private static void Start()
        {
            NewProcess();
            Device.Start(typeof(SplashScreen));
        }

        /// <summary>What a new process starts with: every static field of the app (core and UI) at its initial value.</summary>
        public static void NewProcess()
        {
            // Open generic types are skipped because their static fields can't be read or set.
            foreach (var type in new[] { typeof(App), typeof(SplashScreen) }.SelectMany(t => t.Assembly.GetTypes()).Where(t => !t.ContainsGenericParameters))
            {
                // Constants and readonly fields are left alone; the type initializer run below
                // assigns the readonly ones again.
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                if (type.TypeInitializer == null)
                    continue;
                // reflection runs a type initializer only once; a call runs it again
                var initializer = new DynamicMethod("", null, Type.EmptyTypes, type.Module, true);
                var il = initializer.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                initializer.Invoke(null, null);
            }
        }

        // The app's activities finish as the device closes them; its process ends once the work it left in the background
        // (requests, timer ticks) is done, so none of it reaches the next start.
        private void End()
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            // End needs three quiet passes in a row with no activity left. After the five-second
            // deadline every pass counts as quiet, so waiting stops about three passes later.
            for (var quiet = 0; quiet < 3 || Device.Current != null;)
            {
                while (Device.Current != null)
                {
                    Device.Current.Finish();
                    Device.Pump();
                }
                Device.Pump(0.01);
                ThreadPool.GetAvailableThreads(out int free, out _);
                // Any pass with queued work or busy workers sets the count back to zero.
                quiet = (ThreadPool.PendingWorkItemCount == 0 && free >= _idle) || DateTime.UtcNow > end ? quiet + 1 : 0;
            }
            Device.Stop();
        }

        /// <summary>Whether the view shows the image, once what the screen loads in the background is set.</summary>
        public static bool ShowsImage(string id, string image) => Device.Pump(2, () => Device.Describe(Device.Find(id)).Contains("<" + image + ">"));

        public void Dispose()
        {
            End();
            // The folder is deleted only after End, so no background work still writes into it.
            Directory.Delete(_folder, true);
        }
    }
}
