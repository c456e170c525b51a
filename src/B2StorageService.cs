using System;
using System.IO;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace Timesheet_WinUI3
{
    /// <summary>
    /// Text objects in one Backblaze B2 bucket, reached through B2's S3-compatible API. The
    /// endpoint, bucket and application key come from the environment: B2_SERVICE_URL,
    /// B2_BUCKET_NAME, B2_KEY_ID and B2_APPLICATION_KEY.
    /// </summary>
    public class B2StorageService
    {
        private readonly AmazonS3Client client;
        private readonly string bucketName;

        public B2StorageService()
        {
            bucketName = Environment.GetEnvironmentVariable("B2_BUCKET_NAME");
            var credentials = new BasicAWSCredentials(
                Environment.GetEnvironmentVariable("B2_KEY_ID"),
                Environment.GetEnvironmentVariable("B2_APPLICATION_KEY"));
            client = new AmazonS3Client(credentials, new AmazonS3Config
            {
                ServiceURL = Environment.GetEnvironmentVariable("B2_SERVICE_URL"),
                ForcePathStyle = true
            });
        }

        /// <summary>
        /// The object's text, or null when no object has that key.
        /// </summary>
        public async Task<string> DownloadTextAsync(string key)
        {
            try
            {
                using GetObjectResponse response = await client.GetObjectAsync(bucketName, key);
                using var reader = new StreamReader(response.ResponseStream);
                return await reader.ReadToEndAsync();
            }
            catch (AmazonS3Exception ex) when (ex.ErrorCode == "NoSuchKey")
            {
                return null;
            }
        }

        public async Task UploadTextAsync(string content, string key)
        {
            await client.PutObjectAsync(new PutObjectRequest
            {
                BucketName = bucketName,
                Key = key,
                ContentBody = content,
                UseChunkEncoding = false
            });
        }

        /// <summary>
        /// Adds text to the object's content, on a new line when the content doesn't end with one.
        /// An absent object counts as empty.
        /// </summary>
        public async Task AppendTextAsync(string key, string text)
        {
            string existing = await DownloadTextAsync(key) ?? string.Empty;
            if (existing.Length > 0 && !existing.EndsWith("\n"))
            {
                existing += "\n";
            }
            await UploadTextAsync(existing + text, key);
        }
    }
}
