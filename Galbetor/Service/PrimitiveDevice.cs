/*
 * Describes one device as a JSON record: Json.NET maps each property to the key named in its
 * attribute, and Extra holds any additional fields as an untyped JSON object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galbetor.Service
{
    public class PrimitiveDevice
    {
        /// <summary>
        /// フルパスのデバイスファイル名
        /// </summary>
        [JsonProperty("devicePath")]
        public string DevicePath { get; set; }


        /// <summary>
        /// デバイス名
        /// </summary>
        [JsonProperty("modelName")]
        public string ModelName { get; set; }

        /// <summary>
        /// 通信用セッション情報
        /// </summary>
        [JsonProperty("session")]
        public string Session { get; set; }

        /// <summary>
        /// 追加情報
        /// </summary>
        [JsonProperty("extra")]
        public JObject Extra { get; set; }
    }
}
