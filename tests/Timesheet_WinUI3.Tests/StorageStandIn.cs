/*
 * Runs a local S3-compatible server under Node for the storage tests. Configures B2StorageService
 * through environment variables. One instance is shared by the "storage" test collection and
 * stopped when the collection is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Timesheet_WinUI3.Tests
{
    /// <summary>
    /// Starts the B2 stand-in (stubs/s3rver) on 127.0.0.1 with a fresh data folder and bucket, and
    /// points B2StorageService's settings at it.
    /// </summary>
    public sealed class StorageStandIn : IDisposable
    {
        public const string Bucket = "timesheet";
        private readonly Process server;

        public StorageStandIn()
        {
            string root = AppContext.BaseDirectory;
            // Walks up from the test output folder to the first ancestor that holds
            // stubs/s3rver/start.js. Past the filesystem root, GetDirectoryName returns null and
            // the constructor throws.
            while (!File.Exists(Path.Combine(root, "stubs", "s3rver", "start.js")))
            {
                root = Path.GetDirectoryName(root) ?? throw new InvalidOperationException("stubs/s3rver not found");
            }
            var start = new ProcessStartInfo("node")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(root, "stubs", "s3rver", "start.js"));
            // Arguments passed to the script, in order: the script path, a new empty data folder,
            // and the bucket name.
            start.ArgumentList.Add(Directory.CreateTempSubdirectory("s3rver").FullName);
            start.ArgumentList.Add(Bucket);
            server = Process.Start(start);

            // Blocks until the server writes its first line. The second space-separated word of
            // that line is used as the port.
            string line = server.StandardOutput.ReadLine() ?? throw new InvalidOperationException("s3rver did not start; run npm ci --prefix stubs/s3rver");
            Environment.SetEnvironmentVariable("B2_SERVICE_URL", "http://127.0.0.1:" + line.Split(' ')[1]);
            Environment.SetEnvironmentVariable("B2_BUCKET_NAME", Bucket);
            Environment.SetEnvironmentVariable("B2_KEY_ID", "S3RVER");
            Environment.SetEnvironmentVariable("B2_APPLICATION_KEY", "S3RVER");
        }

        public void Dispose()
        {
            // Closes the server's standard input and waits up to five seconds for it to exit, then
            // kills it.
            server.StandardInput.Close();
            if (!server.WaitForExit(5000))
            {
                server.Kill();
            }
        }
    }

    [CollectionDefinition("storage")]
    public class StorageCollection : ICollectionFixture<StorageStandIn>
    {
    }
}
