/*
 * Tests SendRegistrationForm against the local registration service: successful sends, refused
 * forms, and a body kept on disk until CheckRegistrationInfoAndSendIfNeedAsync resends it. Each
 * test resets the stored state and gets its own port. Tests that need the service start it
 * themselves, and Dispose stops it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using InstallerLib.Registration;
using RegistrationService;
using Xunit;

namespace InstallerLib.Tests
{
    /// <summary>
    /// Sends through the registration service stand-in, started in this process on a free port that
    /// LOCATION_BASE_URL names.
    /// </summary>
    public class SendRegistrationTests : IDisposable
    {
        private readonly StringWriter posted = new StringWriter();
        private readonly string prefix;
        private Service service;

        public SendRegistrationTests()
        {
            TestState.Reset();
            // Binding to port 0 lets the system pick a free loopback port, which is read back and
            // then released for the service to take.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            prefix = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            // Points the location provider at this port, so the config and post addresses resolve
            // to the service.
            Environment.SetEnvironmentVariable("LOCATION_BASE_URL", prefix);
        }

        private void StartService()
        {
            // Synchronized because the service writes from listener callback threads.
            service = new Service(prefix, TextWriter.Synchronized(posted));
            service.Start();
        }

        public void Dispose()
        {
            if (service != null)
            {
                service.Stop();
            }
        }

        [Fact]
        public void SentFormSucceedsAndPostsTheBody()
        {
            StartService();
            FTMRegistrationForm form = FTMRegistrationForm.CreateDefault();
            form.FirstName = "Ann";
            form.Email = "ann@example.org";
            form.RegistrationAgreement = true;
            form.Newsletter = false;
            Dictionary<string, string> fields = form.ToDictionary();

            // Each send must give its connection back, or a later one fails.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(RegistrationTools.SendRegistrationResult.Succeed, RegistrationTools.SendRegistrationForm(fields));
            }

            Assert.Equal(RegistrationResult.Registered, RegistrationTools.SavedRegistrationResult);
            // A successful send stores the fields it was given, and GetRegistrationInfo reads them
            // back.
            Assert.Equal(fields, RegistrationTools.GetRegistrationInfo());
            string body = posted.ToString().Split('\n')[0].Trim();
            // The form fields come first, and the "True" agreement is posted as 1.
            Assert.StartsWith("t_firstname=Ann&t_email=ann%40example.org&c_privacy=1&", body);
            var sent = HttpUtility.ParseQueryString(body);
            // A false flag and an unset TreeVault activation are left out of the body. Build,
            // version, OS, product, partner state and the config's data part are added after the
            // form fields.
            Assert.Null(sent["c_iaminterested29_enews"]);
            Assert.Null(sent["c_tv_activation"]);
            Assert.Equal("1", sent["c_iaminterested29_win"]);
            Assert.Equal("0", sent["h_build"]);
            Assert.Equal("1.0.0", sent["l_kpver"]);
            Assert.Equal(Environment.OSVersion.ToString(), sent["h_win"]);
            Assert.Equal("FTM", sent["l_product"]);
            Assert.Equal("Skipped", sent["l_ancestry"]);
            Assert.Equal("standin", sent["source"]);
        }

        [Fact]
        public void EmptyOrRefusedFormIsInvalidAndNotInterestedStays()
        {
            StartService();
            RegistrationTools.SavedRegistrationResult = RegistrationResult.NotIntereset;
            RegistrationTools.TreeVaultAccountActivated = 1;

            // The service redirects both sends to its ref address, one for lacking an email and
            // one for lacking the agreement; the send reports this as InvalidResult.
            Assert.Equal(RegistrationTools.SendRegistrationResult.InvalidResult, RegistrationTools.SendRegistrationForm(new Dictionary<string, string>()));
            Assert.Equal(RegistrationTools.SendRegistrationResult.InvalidResult,
                RegistrationTools.SendRegistrationForm(new Dictionary<string, string> { { "t_email", "ann@example.org" } }));

            Assert.Equal(RegistrationResult.NotIntereset, RegistrationTools.SavedRegistrationResult);
            // TreeVaultAccountActivated, set to 1 above, is posted as c_tv_activation.
            Assert.Contains("&c_tv_activation=1", posted.ToString());
        }

        [Fact]
        public void UnsentBodyIsKeptUntilTheResendSucceeds()
        {
            var fields = new Dictionary<string, string> { { "t_email", "ann@example.org" }, { "c_privacy", "True" } };
            string kept = TestState.CompanyFolder + @"\UInfoFtm7E8.dat";

            // No service is listening yet, so the send cannot connect and keeps the form body in
            // the company folder.
            Assert.Equal(RegistrationTools.SendRegistrationResult.NoConnect, RegistrationTools.SendRegistrationForm(fields));
            // The kept body holds only the form fields; the added fields are appended when it is
            // sent.
            Assert.Equal("t_email=ann%40example.org&c_privacy=1", File.ReadAllText(kept));

            // The config is read from a file, and nothing listens where it posts.
            string configFolder = Path.Combine(Path.GetTempPath(), "registration");
            Directory.CreateDirectory(configFolder);
            File.WriteAllText(Path.Combine(configFolder, "config.xml"),
                String.Format("<registration><data>&amp;a=1</data><okurl>{0}ok</okurl><post>{0}post</post><ref>{0}ref</ref></registration>", prefix));
            // With a file URI as the base, the config resolves to the file written above, and
            // nothing listens at its post address.
            Environment.SetEnvironmentVariable("LOCATION_BASE_URL", new Uri(Path.GetTempPath()).AbsoluteUri);
            File.Delete(kept);
            Assert.Equal(RegistrationTools.SendRegistrationResult.NoConnect, RegistrationTools.SendRegistrationForm(fields));
            Assert.Equal("t_email=ann%40example.org&c_privacy=1", File.ReadAllText(kept));

            Environment.SetEnvironmentVariable("LOCATION_BASE_URL", prefix);
            StartService();
            // Starts the resend of the kept body in the background; the kept file should disappear
            // once the body is sent.
            RegistrationTools.CheckRegistrationInfoAndSendIfNeedAsync();
            // A form send runs while the resend does.
            Assert.Equal(RegistrationTools.SendRegistrationResult.Succeed, RegistrationTools.SendRegistrationForm(fields));
            // Waits at most 100 × 100 ms, that is ten seconds, for the kept file to go.
            for (int i = 0; i < 100 && File.Exists(kept); i++)
            {
                Thread.Sleep(100);
            }

            Assert.False(File.Exists(kept));
            // Both bodies begin with the same form fields followed by h_build, so this holds
            // whichever send arrives first.
            Assert.StartsWith("t_email=ann%40example.org&c_privacy=1&h_build=", posted.ToString());
        }
    }
}
