// Stand-in for the Aliyun OSS SDK, which NuGet does not serve here: PartETag and the multipart
// upload calls Network.AliOSS.Uploader makes. It keeps each object as a file under the folder its
// endpoint names, <folder>/<bucket>/<key>; parts wait under <folder>/.multipart/<uploadId> until the
// upload completes. ETags are MD5s.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Aliyun.OSS
{
    public class PartETag
    {
        public PartETag(int partNumber, string eTag)
        {
            PartNumber = partNumber;
            ETag = eTag;
        }

        public int PartNumber { get; set; }

        public string ETag { get; set; }
    }

    public class OssClient
    {
        private readonly string folder;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            if (string.IsNullOrEmpty(accessKeyId) || string.IsNullOrEmpty(accessKeySecret))
            {
                throw new ArgumentException("OSS credentials are required");
            }
            folder = endpoint;
        }

        private string PartFolder(string uploadId)
        {
            return Path.Combine(folder, ".multipart", uploadId);
        }

        private static string Md5(byte[] bytes)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "");
            }
        }

        /// <summary>
        /// Returns the upload id.
        /// </summary>
        public string InitiateMultipartUpload(string bucketName, string key)
        {
            var uploadId = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(PartFolder(uploadId));
            return uploadId;
        }

        public PartETag UploadPart(string bucketName, string key, string uploadId, int partNumber, Stream content)
        {
            var bytes = new MemoryStream();
            content.CopyTo(bytes);
            File.WriteAllBytes(Path.Combine(PartFolder(uploadId), partNumber.ToString()), bytes.ToArray());
            return new PartETag(partNumber, Md5(bytes.ToArray()));
        }

        /// <summary>
        /// Joins the listed parts in part order and returns the object's ETag.
        /// </summary>
        public string CompleteMultipartUpload(string bucketName, string key, string uploadId, List<PartETag> partETags)
        {
            var target = Path.Combine(folder, bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (var output = new MemoryStream())
            {
                foreach (var part in partETags.OrderBy(p => p.PartNumber))
                {
                    var bytes = File.ReadAllBytes(Path.Combine(PartFolder(uploadId), part.PartNumber.ToString()));
                    if (Md5(bytes) != part.ETag)
                    {
                        throw new InvalidDataException("part " + part.PartNumber + " does not match its ETag");
                    }
                    output.Write(bytes, 0, bytes.Length);
                }
                File.WriteAllBytes(target, output.ToArray());
                Directory.Delete(PartFolder(uploadId), true);
                return Md5(output.ToArray());
            }
        }
    }
}
