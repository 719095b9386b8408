/*
 * Models one API message as a JSON object whose Content payload may be any JSON container, object
 * or array. Both string conversions serialize the whole instance with the same shared settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galbetor.Service
{
    public class PrimitiveMessage
    {
        /// <summary> API 識別子 </summary>
        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        /// <summary> パラメーター スキーマ URL </summary>
        [JsonProperty("schema")]
        public string Schema { get; set; }

        /// <summary> パラメーター JSON オブジェクト </summary>
        [JsonProperty("content")]
        public JContainer Content { get; set; }

        /// <summary> 通信セッション文字列 </summary>
        [JsonProperty("session")]
        public string Session { get; set; }

        /// <summary> レスポンスステータス </summary>
        [JsonProperty("status")]
        public int? Status { get; set; }

        /// <summary> 分類名 </summary>
        [JsonProperty("category")]
        public string Category { get; set; }

        /// <summary> 動作モード </summary>
        [JsonProperty("method")]
        public int? Method { get; set; }

        /// <summary>
        /// Null properties are left out of the output, so a message with no Status or Method
        /// serializes without "status" or "method" keys instead of writing null values.
        /// </summary>
        protected static readonly JsonSerializerSettings JsonSetting = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
        };

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, JsonSetting);
        }

        /// <summary>
        /// Gives the same JSON as ToString, indented over several lines for display.
        /// </summary>
        public string ToPrintableString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, JsonSetting);
        }
    }
}
