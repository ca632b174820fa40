using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Transfer;

namespace Solralia.Common.Utility
{
    /// <summary>
    /// Upload and existence helpers for Amazon S3. Each call builds its own client from the given
    /// credentials and region.
    /// </summary>
    public static class AmazonS3Utility
    {
        //https://docs.aws.amazon.com/AmazonS3/latest/userguide/upload-objects.html
        public static async Task<bool> UploadStreamToS3(AWSCredentials creds, RegionEndpoint region, string bucketName, string fileNameInS3, string subDirectoryInBucket, Stream inputStream)
        {
            IAmazonS3 s3Client = new AmazonS3Client(creds, region);
            var fileTransferUtility = new TransferUtility(s3Client);

            var uploadRequest = new TransferUtilityUploadRequest();

            // A null or empty sub directory uploads to the bucket root. Otherwise the sub
            // directory is joined to the file name with a slash, as the key's prefix.
            uploadRequest.BucketName = bucketName;
            if (string.IsNullOrEmpty(subDirectoryInBucket))
            {
                uploadRequest.Key = fileNameInS3;
            }
            else
            {
                uploadRequest.Key = subDirectoryInBucket + "/" + fileNameInS3;
            }

            uploadRequest.InputStream = inputStream;

            await fileTransferUtility.UploadAsync(uploadRequest);

            // The result is true whenever the upload completes. A failed upload surfaces as an
            // exception rather than false.
            return true;
        }

        /// <summary>
        /// The parameter order differs from the stream overload: the local path comes before the
        /// file name and the bucket comes after it.
        /// </summary>
        public static async Task<bool> UploadStreamToS3(AWSCredentials creds, RegionEndpoint region, string localFilePath, string fileNameInS3, string bucketName, string subDirectoryInBucket)
        {
            IAmazonS3 s3Client = new AmazonS3Client(creds, region);
            var fileTransferUtility = new TransferUtility(s3Client);

            var uploadRequest = new TransferUtilityUploadRequest();

            uploadRequest.BucketName = bucketName;
            if (string.IsNullOrEmpty(subDirectoryInBucket))
            {
                uploadRequest.Key = fileNameInS3;
            }
            else
            {
                uploadRequest.Key = subDirectoryInBucket + "/" + fileNameInS3;
            }

            uploadRequest.FilePath = localFilePath;

            await fileTransferUtility.UploadAsync(uploadRequest);

            return true;
        }

        /// <summary>
        /// Looks up the key the upload stored: the file name under the sub directory, if one is given.
        /// </summary>
        public static async Task<bool> DoesFileExist(AWSCredentials creds, RegionEndpoint region, string bucketName, string fileNameInS3, string subDirectoryInBucket)
        {
            IAmazonS3 s3Client = new AmazonS3Client(creds, region);

            // The S3 SDK throws when the object does not exist, so a missing file answers false.
            try
            {
                var doesExist = await s3Client.GetObjectMetadataAsync(bucketName, string.IsNullOrEmpty(subDirectoryInBucket) ? fileNameInS3 : subDirectoryInBucket + "/" + fileNameInS3);

                return doesExist != null;
            }
            catch (AmazonS3Exception e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return false;
            }
        }
    }
}
