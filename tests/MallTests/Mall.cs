using System.Diagnostics;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MallTests
{
    /// <summary>
    /// One run of the app as a person starts it: the server stand-in on a free loopback port with fresh data,
    /// then the device stand-in in its own process with an empty data folder, driven by its commands.
    /// </summary>
    public sealed class Mall : IDisposable
    {
        public const string Prompt = ">";
        readonly MallServer.RunningServer server;
        Process phone;
        public string DataDir { get; } = Directory.CreateTempSubdirectory("mall-device-").FullName;
        public string Url => server.BaseAddress;
        /// <summary> The server's data (lock Store.Sync), e.g. to read the SMS code it "sent". </summary>
        public MallServer.Store Store => server.Store;

        public Mall(bool serverUp = true)
        {
            server = MallServer.Server.Start("http://127.0.0.1:0");
            if (!serverUp)
            {
                server.Dispose();
            }
            StartPhone();
        }

        /// <summary> Starts the phone (again, after StopPhone): Android starts the app from its launcher; "--off" leaves it closed. </summary>
        public string StartPhone(string options = "")
        {
            string dll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "MallTests"), Path.Combine("stubs", "Device")), "Device.dll");
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" --data \"{DataDir}\" {options}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
                UseShellExecute = false,
            };
            info.Environment["MALL_SERVER"] = Url;
            phone = Process.Start(info);
            return ReadToPrompt();
        }

        /// <summary> Runs one device command and returns what the device printed for it. </summary>
        public string Do(string command)
        {
            phone.StandardInput.WriteLine(command);
            return ReadToPrompt();
        }

        /// <summary> The device's screen after the commands, one a line. </summary>
        public string Screen(params string[] commands)
        {
            foreach (string command in commands)
            {
                Do(command);
            }
            return Do("show");
        }

        /// <summary> Logs in on the login page on screen: types the account and password, taps 登录; returns the screen. </summary>
        public string LogIn(string account, string password) =>
            Screen("type ety_Account " + account, "type ety_Password " + password, "tap btn_Submit");

        /// <summary> Taps the footer's button (e.g. "center" for 我的, "cart") to open the login page and logs in there; returns the screen. </summary>
        public string LogInFrom(string footer, string account, string password)
        {
            Do("tap btn_Footer_" + footer);
            return LogIn(account, password);
        }

        /// <summary> Starts the app and logs in from the footer's "我的"; the personal centre is then on screen. </summary>
        public static Mall SignedIn(string account, string password)
        {
            var mall = new Mall();
            Assert.Contains("page PersonalPage", mall.LogInFrom("center", account, password));
            return mall;
        }

        /// <summary> A copy of the member's row in the server's data, by its MemLoginID. </summary>
        public JObject Member(string id)
        {
            lock (Store.Sync)
            {
                return (JObject)Store.Find("members", "MemLoginID", id).DeepClone();
            }
        }

        /// <summary> Fills the address form on screen and picks its region, one list row a level; returns the screen. </summary>
        public string FillAddress(string name, string mobile, string street, int city, int district)
        {
            Do("type ety_Name " + name);
            Do("type ety_Phone " + mobile);
            Do("type ety_Address " + street);
            Do("tap Stack_Area");
            Do("row listView 0");
            Do("row listView " + city);
            return Screen("row listView " + district);
        }

        string ReadToPrompt()
        {
            var text = new StringBuilder();
            var read = Task.Run(() =>
            {
                string line;
                while ((line = phone.StandardOutput.ReadLine()) != null && line != Prompt)
                {
                    text.AppendLine(line);
                }
            });
            if (!read.Wait(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("the device did not answer:\n" + text);
            }
            return text.ToString();
        }

        /// <summary> Stops the server stand-in, as when the phone loses its connection: the app's requests fail. </summary>
        public void StopServer() => server.Dispose();

        /// <summary> Closes the app as Android ends its process; its data folder stays for the next start. </summary>
        public void StopPhone()
        {
            if (!phone.HasExited)
            {
                phone.Kill(true);
                phone.WaitForExit();
            }
        }

        public void Dispose()
        {
            StopPhone();
            server.Dispose();
            Directory.Delete(DataDir, true);
        }
    }
}
