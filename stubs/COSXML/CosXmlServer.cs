// Stand-in for the Tencent COS SDK, which NuGet does not serve here: only PutObject, which
// TXOssUploader calls. It keeps each object as a file under the folder its region names,
// <folder>/<bucket>/<key>.
using System;
using System.IO;

namespace COSXML
{
    public class PutObjectRequest
    {
        public PutObjectRequest(string bucket, string key, string srcPath)
        {
            Bucket = bucket;
            Key = key;
            SrcPath = srcPath;
        }

        public string Bucket { get; private set; }
        public string Key { get; private set; }
        public string SrcPath { get; private set; }
    }

    public class CosXmlServer
    {
        private readonly string folder;

        /// <summary>
        /// region names the storage folder; the keys are taken as given.
        /// </summary>
        public CosXmlServer(string region, string secretId, string secretKey)
        {
            if (string.IsNullOrEmpty(secretId) || string.IsNullOrEmpty(secretKey))
            {
                throw new ArgumentException("COS credentials are required");
            }
            folder = region;
        }

        public void PutObject(PutObjectRequest request)
        {
            var target = Path.Combine(folder, request.Bucket, request.Key);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(request.SrcPath, target, true);
        }
    }
}
