using System;
using System.Threading.Tasks;
using Amazon.S3;
using Xunit;

namespace Timesheet_WinUI3.Tests
{
    [Collection("storage")]
    public class StorageTests
    {
        /// <summary>
        /// A new GUID in every key keeps tests from reading each other's objects in the shared
        /// bucket.
        /// </summary>
        private static string NewKey() => "Acme_Tools_12345/Evrazo/Timesheetdata/tsl/" + Guid.NewGuid() + ".csv";

        [Fact]
        public async Task UploadedTextDownloadsAgain()
        {
            var b2 = new B2StorageService();
            string key = NewKey();
            await b2.UploadTextAsync("Username,Password\nAnn,pw\n", key);
            Assert.Equal("Username,Password\nAnn,pw\n", await b2.DownloadTextAsync(key));
        }

        [Fact]
        public async Task MissingObjectDownloadsAsNull()
        {
            Assert.Null(await new B2StorageService().DownloadTextAsync(NewKey()));
        }

        [Fact]
        public async Task OtherFailuresPropagate()
        {
            // Changes a process-wide setting. The finally block restores it so later tests in the
            // collection use the real bucket again.
            Environment.SetEnvironmentVariable("B2_BUCKET_NAME", "no-such-bucket");
            try
            {
                await Assert.ThrowsAsync<AmazonS3Exception>(() => new B2StorageService().DownloadTextAsync(NewKey()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("B2_BUCKET_NAME", StorageStandIn.Bucket);
            }
        }

        [Fact]
        public async Task AppendedRowsStandOnePerLine()
        {
            var b2 = new B2StorageService();
            string key = NewKey();
            // LoginAdmin appends rows with no line break, to an absent object and then to one.
            await b2.AppendTextAsync(key, "Ann,pw,8,4,0,0,3/2/2026");
            await b2.AppendTextAsync(key, "Ann,pw,6,4,2,0,3/3/2026");
            // A line break is added between the two rows, but none after the last row.
            Assert.Equal("Ann,pw,8,4,0,0,3/2/2026\nAnn,pw,6,4,2,0,3/3/2026", await b2.DownloadTextAsync(key));

            // MainPage appends rows that end with a line break: no blank line comes between.
            await b2.UploadTextAsync("TimeIn,TimeOut,TimeWorked\n", key);
            await b2.AppendTextAsync(key, "3/2/2026 08:00 AM,,\n");
            // No extra break is added when the stored text already ends with one.
            Assert.Equal("TimeIn,TimeOut,TimeWorked\n3/2/2026 08:00 AM,,\n", await b2.DownloadTextAsync(key));
        }
    }
}
