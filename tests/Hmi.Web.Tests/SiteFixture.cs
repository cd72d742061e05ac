/*
 * Builds a throwaway copy of the example site under the temp folder and starts PlatformWebService
 * on a loopback port. It rewrites the copied Web.config to point at that port, writes two Tags
 * resource files and creates Host on the site. The tests in the "Site" collection share one
 * instance, and Json and SignIn send commands through its Host. Test parallelization is off for
 * the whole assembly, and the constructor sets TZ for the whole process. Dispose stops Host, then
 * the application domain, then the service.
 */
using System;
using System.IO;
using System.Web.Hosting;
using Example;
using GarnovexWebService;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hmi.Web.Tests
{
    /// <summary>
    /// Lays out a temporary site as example/ does, starts the platform's stand-in on a free loopback
    /// port and creates the example host's application domain on the site.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        private readonly PlatformWebService _service;
        private readonly string _site;

        public SiteFixture()
            : this("")
        {
        }

        /// <param name="appSettings">More "add" elements for the site's appSettings.</param>
        protected SiteFixture(string appSettings)
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            Root = Path.Combine(Path.GetTempPath(), "hmi-web-tests-" + Guid.NewGuid().ToString("N"));
            ServiceLog = new StringWriter();
            _service = new PlatformWebService(bin, ServiceLog);
            // Port 0 asks the system for a free port, and the returned port is the one written
            // into Web.config below.
            var port = _service.Start("127.0.0.1", 0);

            var site = _site = Path.Combine(Root, "WebHmi");
            Copy(bin, Path.Combine(site, "bin"));
            // App_data goes to Root/SystemDataService/App_data, beside the site folder rather than
            // inside it.
            Copy(Path.Combine(bin, "App_data"), DataFolder(""));
            // The example site's Web.config, pointed at the stand-in's port.
            var config = File.ReadAllText(Path.Combine(bin, "Site.config"));
            // The match includes the end of the add element, so extra appSettings elements land
            // right after it. If the text is not found, the config is written unchanged and
            // appSettings is dropped.
            File.WriteAllText(Path.Combine(site, "Web.config"), config.Replace("localhost:23200\" />", $"127.0.0.1:{port}\" />{appSettings}"));
            Directory.CreateDirectory(Path.Combine(Root, "Resources"));
            // Only a neutral and an "fr" file exist, so a lookup for "fr-CA" has to fall back to
            // "fr".
            File.WriteAllText(Path.Combine(Root, "Resources", "Tags.resx"), Resx("Current", "Current (neutral)"));
            File.WriteAllText(Path.Combine(Root, "Resources", "Tags.fr.resx"), Resx("Current", "Courant"));

            // A fixed current zone for the time zone job test: UTC.
            Environment.SetEnvironmentVariable("TZ", "UTC");
            // Host is created last, after the site is laid out and TZ is set.
            Host = Host.Create(site);
        }

        public string Root { get; }

        public StringWriter ServiceLog { get; }

        public Host Host { get; }

        /// <summary>
        /// DataFolder("") gives the App_data root itself.
        /// </summary>
        public string DataFolder(string folder)
        {
            return Path.Combine(Root, "SystemDataService", "App_data", folder);
        }

        /// <summary>
        /// Runs one typed command and reads its JSON result.
        /// </summary>
        public JToken Json(string command)
        {
            var output = Host.Run(command);
            try
            {
                return JToken.Parse(output);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                // Output that is not JSON, such as an error text, becomes a test failure that
                // shows both the command and the raw output.
                throw new Xunit.Sdk.XunitException($"{command} gave: {output}");
            }
        }

        public void SignIn(string user)
        {
            // The password is the user name plus "-pass".
            Assert.True((bool)Json($"IWebAuthorizationProvider.GetWebUser [\"{user}\",\"{user}-pass\"]")["IsValidUser"]);
        }

        public void Dispose()
        {
            // The order is host, then the application domain keyed by the site path, then the
            // service the site calls.
            Host.Shutdown();
            ApplicationManager.GetApplicationManager().ShutdownApplication(_site);
            _service.Stop();
        }

        private static string Resx(string key, string value)
        {
            // This is the assembly-qualified suffix for the reader and writer types named in the
            // resheaders.
            const string forms = ", System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
            return "<root><resheader name=\"resmimetype\"><value>text/microsoft-resx</value></resheader>"
                + $"<resheader name=\"reader\"><value>System.Resources.ResXResourceReader{forms}</value></resheader>"
                + $"<resheader name=\"writer\"><value>System.Resources.ResXResourceWriter{forms}</value></resheader>"
                + $"<data name=\"{key}\"><value>{value}</value></data></root>";
        }

        /// <summary>
        /// Paths are mapped by replacing the from prefix. Folders are created before files, and
        /// File.Copy throws if a target file already exists.
        /// </summary>
        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var directory in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(directory.Replace(from, to));
            }

            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(from, to));
            }
        }
    }

    /// <summary>
    /// A site whose session management loop makes its passes without a pause.
    /// </summary>
    public sealed class BusySessionLoopSiteFixture : SiteFixture
    {
        /// <summary>
        /// An interval of 0 minutes makes the session loop run with no wait between passes.
        /// </summary>
        public BusySessionLoopSiteFixture()
            : base("<add key=\"SessionManagementIntervalMinutes\" value=\"0\" />")
        {
        }
    }

    /// <summary>
    /// Every class marked [Collection("Site")] gets the same single SiteFixture.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
