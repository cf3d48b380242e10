/*
 * Provides two local HTTP sources for download tests. FirmwareServer runs python3's http.server
 * over a temporary folder and points the program at it through a Mono registry file. HeldPackage
 * serves one package from its own listener but holds every answer until Release. FirmwareServer
 * picks a port, writes the registry value, starts the process and waits until the port accepts
 * connections, so Publish and the served URLs work as soon as the constructor returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FenteVel.Tests
{
    /// <summary>
    /// The firmware server stand-in: a folder of firmware info files and packages served by
    /// python3 -m http.server on 127.0.0.1, with the registry value pointing the program at it.
    /// </summary>
    public sealed class FirmwareServer : IDisposable
    {
        /// <summary>
        /// Each instance gets its own uniquely named folder, which Dispose deletes with everything
        /// in it.
        /// </summary>
        public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fentevel-server-" + Guid.NewGuid())).FullName;
        private readonly Process server;

        public FirmwareServer()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped again so
            // the Python server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var registry = Path.Combine(Folder, "registry");
            // Mono's registry emulation keeps each key as a folder holding a values.xml file. This
            // path builds that key under the folder that MONO_REGISTRY_PATH names.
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
            // The empty handler together with BeginErrorReadLine keeps draining the server's
            // stderr, where http.server writes its request log.
            server.ErrorDataReceived += (sender, e) => { };
            server.BeginErrorReadLine();
            // Connect attempts are retried until one succeeds. Traced: the exception is rethrown
            // when tries reaches 101, after 101 sleeps of 100 ms, about ten seconds.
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
            // The file is named from the DFU product id and served from the folder root. The more
            // argument is inserted inside FirmwareInfo after the file URL.
            File.WriteAllText(Path.Combine(Folder, "firmwareinfo_" + dfuProductId + ".xml"),
                              "<FirmwareInfo><LatestVersion>" + latestVersion + "</LatestVersion><ReleaseDate>2026-11-30</ReleaseDate>" +
                              "<FirmwareFileUrl>" + firmwareFile + "</FirmwareFileUrl>" + more + "</FirmwareInfo>");
        }

        public void Dispose()
        {
            // The process is killed and awaited before the folder is deleted.
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// A firmware package served on 127.0.0.1 that answers no request until Release is called,
    /// so that a download stays in progress for as long as the test needs.
    /// </summary>
    sealed class HeldPackage : IDisposable
    {
        /// <summary>
        /// Unlike FirmwareServer, this listener stays open, so Url can read its port from
        /// LocalEndpoint.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// A manual-reset event: once set, it stays set, so every later request is answered at
        /// once.
        /// </summary>
        private readonly ManualResetEvent released = new ManualResetEvent(false);
        private readonly byte[] contents;

        public HeldPackage(string package)
        {
            contents = File.ReadAllBytes(package);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url
        {
            // The server ignores the request path, so "/held.zip" only gives the URL a file name.
            get { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/held.zip"; }
        }

        public void Release()
        {
            released.Set();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        try
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            // Request lines are read up to the blank line that ends the header, or
                            // up to the end of the stream. ReadLine returns "" for the blank line
                            // and null at the end.
                            while (!string.IsNullOrEmpty(reader.ReadLine()))
                            {
                            }
                            // The request is held here until Release or Dispose sets the event.
                            released.WaitOne();
                            // HTTP/1.0 with Content-Length lets the client read the whole body.
                            // The using block then closes the connection.
                            var header = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + contents.Length + "\r\n\r\n");
                            stream.Write(header, 0, header.Length);
                            stream.Write(contents, 0, contents.Length);
                        }
                        catch (IOException)
                        {
                            // The request was aborted before its answer.
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// Setting the event first frees a Serve thread waiting on it. Stopping the listener then
        /// makes AcceptTcpClient throw, which ends the loop through the outer catch.
        /// </summary>
        public void Dispose()
        {
            released.Set();
            listener.Stop();
        }
    }
}
