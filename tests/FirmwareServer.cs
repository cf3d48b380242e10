using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FenteVel.Tests
{
    /// <summary>
    /// The firmware server stand-in: a folder of firmware info files and packages served by
    /// python3 -m http.server on 127.0.0.1, with the registry value pointing the program at it.
    /// </summary>
    public sealed class FirmwareServer : IDisposable
    {
        public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fentevel-server-" + Guid.NewGuid())).FullName;
        private readonly Process server;

        public FirmwareServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var registry = Path.Combine(Folder, "registry");
            var key = Directory.CreateDirectory(Path.Combine(registry, "LocalMachine", "software", "fenlario", "direct")).FullName;
            File.WriteAllText(Path.Combine(key, "values.xml"),
                              "<values><value name=\"FirmwareUpdateCheckBaseUrl\" type=\"string\">http://127.0.0.1:" + port + "</value></values>");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);

            server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory " + Folder)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            server.ErrorDataReceived += (sender, e) => { };
            server.BeginErrorReadLine();
            for (var tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        break;
                    }
                }
                catch (SocketException)
                {
                    if (tries > 100)
                    {
                        throw;
                    }
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Publishes a firmware info file for a DFU product id, naming a package file.</summary>
        public void Publish(string dfuProductId, string latestVersion, string firmwareFile, string more = "")
        {
            File.WriteAllText(Path.Combine(Folder, "firmwareinfo_" + dfuProductId + ".xml"),
                              "<FirmwareInfo><LatestVersion>" + latestVersion + "</LatestVersion><ReleaseDate>2026-11-30</ReleaseDate>" +
                              "<FirmwareFileUrl>" + firmwareFile + "</FirmwareFileUrl>" + more + "</FirmwareInfo>");
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
