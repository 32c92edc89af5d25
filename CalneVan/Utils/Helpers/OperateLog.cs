using CalneVan.Model;
using Newtonsoft.Json.Linq;

namespace CalneVan.Utils.Helpers
{
    /// <summary>
    /// 事件日志包里的 info.json
    /// </summary>
    public static class OperateLog
    {
        /// <summary>
        /// 会话开始时写 info.json；日志包目录名为 vpsId_sessionId_时间
        /// </summary>
        public static void InfoLog(JObject config, PackageInfo info, string eventLogPath, string csvName)
        {
            var infoJson = new JObject
            {
                { "vpsId", Path.GetFileName(eventLogPath).Split('_')[0] },
                { "sessionId", config.Value<string>("session.id", string.Empty) },
                { "startTime", TimeModel.CurTime },
                { "csv", csvName },
                { "config", config }
            };
            FileHelpers.SaveStrToFile(infoJson.ToString(), Path.Combine(eventLogPath, "info.json"));
        }

        /// <summary>
        /// 会话结束时记下结束时间
        /// </summary>
        public static void ChangeInfoLog(long endTime, string infoJsonPath)
        {
            if (!File.Exists(infoJsonPath))
            {
                return;
            }
            var infoJson = JObject.Parse(FileHelpers.GetFileToString(infoJsonPath));
            infoJson["endTime"] = endTime;
            FileHelpers.SaveStrToFile(infoJson.ToString(), infoJsonPath);
        }
    }
}
