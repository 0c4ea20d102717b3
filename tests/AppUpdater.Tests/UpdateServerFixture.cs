/*
 * Runs the update server as a python3 child process over a temporary root folder. It then makes
 * that server the default proxy of this process, so WebRequests go to it whatever host they name.
 * Publish rewrites the version list and zip the server hands out. Dispose kills the server and
 * deletes the root folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

namespace AppUpdater.Tests
{
    // starts stubs/update-server on a folder of its own and makes it the HTTP proxy of this process
    public class UpdateServerFixture : IDisposable
    {
        /// <summary>
        /// The name is used for the server folder, the list row and the zip.
        /// </summary>
        public const string Application = "LinkedinLeadsElite";
        readonly string root = Path.Combine(Path.GetTempPath(), "appupdater-server-" + Guid.NewGuid());
        readonly Process server;

        public UpdateServerFixture()
        {
            Directory.CreateDirectory(Path.Combine(root, Application, "AppUpdates"));
            // Port 0 makes the system pick a free loopback port. The listener is stopped so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Climbs five folders from the test output folder to reach the script.
            string script = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/update-server/server.py"));
            server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" \"" + root + "\" " + port) { UseShellExecute = false, RedirectStandardError = true });
            server.BeginErrorReadLine(); // its request log
            // Retries 50 times at 100 ms, about 5 seconds. On the next failure the filter is
            // false, so the SocketException escapes and the fixture fails.
            for (int tries = 0; ; tries++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) when (tries < 50) { Thread.Sleep(100); }
            }
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        }

        // AppVersions.xml with the application's row (none when version is null) beside another application's;
        // the application's zip holds one entry, named zipEntry, with the bytes of SharpZipLib's dll (none when null)
        public void Publish(string version, string zipEntry = null)
        {
            string folder = Path.Combine(root, Application, "AppUpdates");
            string row = version == null ? "" : "<Table1><ApplicationName>" + Application + "</ApplicationName><Version>" + version + "</Version></Table1>";
            File.WriteAllText(Path.Combine(folder, "AppVersions.xml"), "<NewDataSet><Table1><ApplicationName>Other</ApplicationName><Version>9.0.0.0</Version></Table1>" + row + "</NewDataSet>");
            string zip = Path.Combine(folder, Application + ".zip");
            // The old zip is removed first, so publishing with no entry leaves none and the
            // download gets a 404.
            File.Delete(zip);
            if (zipEntry == null)
                return;
            using (var output = new ZipOutputStream(File.Create(zip)))
            {
                output.PutNextEntry(new ZipEntry(zipEntry));
                byte[] content = File.ReadAllBytes(typeof(ZipEntry).Assembly.Location);
                output.Write(content, 0, content.Length);
            }
        }

        public void Dispose()
        {
            // The server is killed before its folder is deleted.
            server.Kill();
            Directory.Delete(root, true);
        }
    }
}
