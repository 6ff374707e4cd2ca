using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using WebServicesStandIn;

namespace TalvoLix.Application.Core.EntityCore.Database.Tests
{
    /// <summary>
    /// The web-service stand-in over https on a free port of 127.0.0.1, where part 001 calls the
    /// services, with the back end's database for the dossiers it creates. Mono's HttpListener takes
    /// the port's certificate from {ApplicationData}/.mono/httplistener; it is made (makecert) and
    /// trusted (cert-sync --user) in a configuration home of this test run (XDG_CONFIG_HOME), so
    /// that the user's own trust store stays as it was.
    /// </summary>
    public sealed class HttpsServices : IDisposable
    {
        private readonly string configurationHome;
        private readonly string userConfigurationHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public HttpsServices()
        {
            int port = ServiceStandIn.FreePort();
            configurationHome = Path.Combine(Path.GetTempPath(), "talvolix-tests-" + port);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configurationHome);
            string certificates = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            Directory.CreateDirectory(certificates);
            string certificate = Path.Combine(certificates, port + ".cer"), key = Path.Combine(certificates, port + ".pvk");
            // Mono's TLS server fails the handshake with a key one of whose numbers has a zero first
            // byte (about one key in fifty): such a key is made again.
            do
            {
                File.Delete(key);
                Run("makecert", "-r -n \"CN=127.0.0.1\" -eku 1.3.6.1.5.5.7.3.1 -sv \"" + key + "\" \"" + certificate + "\"");
            }
            while (HasShortNumber(key));
            Run("openssl", "x509 -inform der -in \"" + certificate + "\" -out \"" + certificate + ".pem\"");
            Run("cert-sync", "--user \"" + certificate + ".pem\"");

            StandIn = new ServiceStandIn(true, port);
            StandIn.Store.Database = ConfigurationManager.ConnectionStrings["Welrero.CommunicationCentre.Settings.Database"];
        }

        public ServiceStandIn StandIn { get; }

        public void Dispose()
        {
            StandIn.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", userConfigurationHome);
            Directory.Delete(configurationHome, true);
        }

        /// <summary>
        /// Whether a number of the RSA key in the PVK file (after its 24-byte header, an 8-byte blob
        /// header and a 12-byte RSAPUBKEY: modulus, the two primes, the two exponents, the
        /// coefficient and the private exponent, each little-endian at its full length) has a zero
        /// most significant byte.
        /// </summary>
        private static bool HasShortNumber(string keyFile)
        {
            byte[] key = File.ReadAllBytes(keyFile);
            int bits = BitConverter.ToInt32(key, 24 + 8 + 4);
            int end = 24 + 8 + 12;
            foreach (int length in new[] { bits / 8, bits / 16, bits / 16, bits / 16, bits / 16, bits / 16, bits / 8 })
            {
                end += length;
                if (key[end - 1] == 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static void Run(string program, string arguments)
        {
            var startInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(program + " failed: " + output);
                }
            }
        }
    }
}
