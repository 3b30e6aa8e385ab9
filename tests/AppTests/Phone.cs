using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Host;
using Backend;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppTests
{
    /// <summary>Boots the app on the host stand-in as the device does, against one backend stand-in per test run.</summary>
    static class Phone
    {
        static BackendServer backend;
        static readonly string DataDir = Path.Combine(Path.GetTempPath(), "ralsanex-apptests-" + Environment.ProcessId);

        public static BackendServer Backend
        {
            get
            {
                if (backend == null)
                {
                    var data = Path.Combine(DataDir + "-backend");
                    Directory.CreateDirectory(data);
                    foreach (var f in Directory.GetFiles(BackendServer.DefaultDataDir()))
                        File.Copy(f, Path.Combine(data, Path.GetFileName(f)), true);
                    backend = new BackendServer(data) { Log = null };
                    backend.Start();
                }
                return backend;
            }
        }

        /// <summary>Starts the app; fresh wipes the device's data folder first, as a first start.</summary>
        public static void Boot(bool fresh = true)
        {
            Environment.SetEnvironmentVariable("RALSANEX_BASE_URL", Backend.BaseUrl);
            AndroidHost.Boot(typeof(AldeNix.RalsaNexApplication).Assembly, DataDir, fresh);
        }

        /// <summary>A first start walked to the home screen: terms accepted, the first location picked.</summary>
        public static void BootHome()
        {
            Boot();
            AndroidHost.Tap("btnAccept");
            AndroidHost.Pick("location_list", 0);
            Assert.Equal("HomeScreenActivity", Top);
        }

        /// <summary>Home reached, then the device's company file changed and the app started again on it.</summary>
        public static void BootHomeWithCompany(Action<JsonObject> change)
        {
            BootHome();
            var file = Path.Combine(AndroidHost.DataDir, "company.json");
            var company = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            change(company);
            File.WriteAllText(file, company.ToJsonString());
            Boot(fresh: false);
            Assert.Equal("HomeScreenActivity", Top);
        }

        public static string Top => AndroidHost.TopActivity?.GetType().Name;

        public static string Text(string id) => AndroidHost.TextOf(AndroidHost.FindView(id));

        public static void NoErrors() => Assert.Empty(AndroidHost.TakeErrors().Select(e => e.ToString()));
    }
}
