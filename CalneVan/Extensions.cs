using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalneVan
{
    public static class Extensions
    {
        /// <summary>
        /// 按点分路径（如 "session.tags.vpsIp"）取值，不存在或为 null 时返回默认值
        /// </summary>
        public static T Value<T>(this JObject jo, string path, T defaultValue)
        {
            JToken token = jo;
            foreach (var key in path.Split('.'))
            {
                token = (token as JObject)?[key];
                if (token == null || token.Type == JTokenType.Null)
                {
                    return defaultValue;
                }
            }
            if (token is T value)
            {
                return value;
            }
            return token.ToObject<T>();
        }

        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
