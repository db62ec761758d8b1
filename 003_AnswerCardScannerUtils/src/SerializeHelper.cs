/*
 * Wraps Json.NET and XmlSerializer to convert objects to and from strings. Both deserializers log
 * failures and return default(T), so callers cannot tell a failure from a null result.
 */
namespace AnswerCardScannerUtils
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using Quanevel.Common.Utility.Logger;

    /// <summary>
    /// 序列化相关的工具类
    /// </summary>
    public class SerializeHelper
    {
        public static T JsonToObject<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                // After this, a malformed string and the JSON text "null" both reach the caller as
                // default(T).
                Log.Error(ex, "", "1");
                return default(T);
            }
        }

        // List json化  传入List数据
        public static string ToJSON(object obj)
        {
            // Uses Json.NET's default settings, so nulls are written and property names keep their
            // declared case.
            return JsonConvert.SerializeObject(obj);
        }


        /// <summary>
        /// 反序列化
        /// </summary>
        public static T XmlDeserialize<T>(string str)
        {
            T result;
            // A null str throws from the StringReader constructor, which runs outside the try.
            using (StringReader reader = new StringReader(str))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    result = (T)serializer.Deserialize(reader);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "", "1");
                    result = default(T);
                }
            }
            return result;
        }

        /// <summary>
        /// 序列化
        /// </summary>
        public static string XmlSerialize<T>(T obj)
        {
            // Has no catch, so serialization errors reach the caller, unlike in XmlDeserialize.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter sw = new StringWriter())
            {
                serializer.Serialize(sw, obj);
                return sw.ToString();
            }
        }
    }
}
