/*
 * Keeps a map of named objects in memory: LoadDataInfo copies single keys in from the file at
 * path, GetData, SetData and IsExist touch only the map, and SaveDataInfo writes the map over the
 * file it is given.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace AnswerCardScannerPro.Service
{
    /// <summary>
    /// A file of named objects. Saving keeps the keys already in the file and replaces only the
    /// ones set here, so several kinds of data can share one file.
    /// </summary>
    public class DatEx
    {
        private readonly string path;
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public DatEx(string path)
        {
            this.path = path;
        }

        private static Dictionary<string, object> Read(string file)
        {
            // A missing file gives an empty map; otherwise the file must hold a serialized
            // Dictionary<string, object>, or the cast throws.
            if (!File.Exists(file))
            {
                return new Dictionary<string, object>();
            }
            using (var stream = File.OpenRead(file))
            {
                return (Dictionary<string, object>)new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// 读取文件中指定名称的数据
        /// </summary>
        public void LoadDataInfo(string key)
        {
            object value;
            // A key absent from the file leaves any value already held here untouched.
            if (Read(path).TryGetValue(key, out value))
            {
                data[key] = value;
            }
        }

        public bool IsExist(string key)
        {
            // A key that is in the file but was never loaded gives false.
            return data.ContainsKey(key);
        }

        public object GetData(string key)
        {
            object value;
            return data.TryGetValue(key, out value) ? value : null;
        }

        public void SetData(string key, object obj)
        {
            data[key] = obj;
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public void SaveDataInfo(string savePath)
        {
            var all = Read(savePath);
            foreach (var item in data)
            {
                all[item.Key] = item.Value;
            }
            // The old file is read in full before File.Create truncates it, so its other keys
            // survive the rewrite.
            using (var stream = File.Create(savePath))
            {
                new BinaryFormatter().Serialize(stream, all);
            }
        }
    }
}
