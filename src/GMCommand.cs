/*
 * Sends commands to a MUIP HTTP service and reports each outcome to the user. The UI entry points
 * take a button, allocate a log entry with LogView.AddLog, and either hand a task to
 * ButtonUtils.Wait or drive the button's progress state themselves. The task-returning Execute and
 * ExecuteSendMail build parameters, call MUIPManager.GET, parse the JSON body, and turn retcode
 * into log lines, snackbar messages and a string result. MUIPManager.GET assembles the query
 * string, adds a ticket and a SHA-256 sign, rewrites some escapes and performs the GET. Results
 * are strings: "succ" on success, otherwise empty or an error text.
 */
using System.Net.Http;
using System.Web;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Text;
using System.Windows.Controls;
using GM.Modal;
using GM.Model;
using GM.Utils;
using GM.View;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace GM
{
    /// <summary>
    /// GMCommand
    /// </summary>
    internal class GMCommand
    {
        /// <summary>
        /// Manages the button itself: it shows an indeterminate progress indicator and disables the
        /// button for the duration of the call.
        /// </summary>
        public static async void ExecuteOnlinePlayerNum(Button button)
        {
            ButtonProgressAssist.SetIsIndeterminate(button, true);
            ButtonProgressAssist.SetIsIndicatorVisible(button, true);
            button.IsEnabled = false;
            int logIndex = LogView.AddLog();
            LogView.InfoLog("执行:查询在线人数...", logIndex);
            try
            {
                // No parameters are passed, so the request carries only cmd, region, ticket and
                // sign.
                string respText = await MUIPManager.GET(1101, null!);
                // Newlines are stripped before parsing, so they cannot appear inside any JSON
                // string value.
                respText = respText.Replace("\n", "");
                JObject obj = JsonConvert.DeserializeObject<JObject>(respText)!;
                // A missing retcode gives Convert.ToInt32(null), which is 0, so it counts as
                // success.
                int retcode = Convert.ToInt32(obj?["retcode"]?.ToString());
                string msg = "no msg";
                if (obj?["msg"] != null)
                {
                    msg = obj["msg"]!.ToString();
                }
                if (retcode == 0)
                {
                    // If the nested field is missing, the count shown is 0.
                    int onlinePlayerNum = Convert.ToInt32(obj?["data"]?["online_player_num_except_sub_account"]?.ToString());
                    LogView.SuccLog("成功", logIndex, true);
                    LogView.InfoLog($"当前在线人数：{onlinePlayerNum}", logIndex);
                    Snack.Success($"当前在线人数：{onlinePlayerNum}");
                }
                else
                {
                    LogView.ErrorLog("失败", logIndex, true);
                    LogView.ErrorLog("原因：\n" + msg, logIndex);
                    LogView.ErrorLog("响应：\n" + respText, logIndex);
                    Snack.Error("执行失败，详情见日志");
                }
            }
            catch (Exception e)
            {
                // Any exception ends up here with the same connection dialog, including a body
                // that is not valid JSON.
                LogView.ErrorLog("失败", logIndex, true);
                LogView.ErrorLog("原因：" + e.Message, logIndex);
                MessageDialog.Error("无法连接至MUIP服务\n请检查MUIP服务状态及相关配置");
            }
            // Runs after both the success path and the catch path, so the button is always
            // re-enabled.
            ButtonProgressAssist.SetIsIndeterminate(button, false);
            ButtonProgressAssist.SetIsIndicatorVisible(button, false);
            button.IsEnabled = true;
        }

        /// <summary>
        /// 指令调用 (uid,msg)
        /// </summary>
        /// <param name="button"></param>
        /// <param name="msg"></param>
        public static void Execute(Button button, string msg)
        {
            // Uses command 1116 with the configured UID as the target player.
            Execute(button, 1116, new Dictionary<string, string> { { "uid", Resource.Config.UID }, { "msg", msg } });
        }
        /// <summary>
        /// 指令调用
        /// </summary>
        /// <param name="button"></param>
        /// <param name="cmd"></param>
        /// <param name="param"></param>
        public static async void Execute(Button button, int cmd, Dictionary<string, string> param)
        {
            int logIndex = LogView.AddLog();
            // The log entry is created before the task starts, so every line from this run goes
            // into the same entry.
            await ButtonUtils.Wait(button, Execute(cmd, param, logIndex));
        }

        /// <summary>
        /// 指令调用 (uid,msg)
        /// </summary>
        /// <param name="toggleButton"></param>
        /// <param name="msg"></param>
        public static async void Execute(ToggleButton toggleButton, string msg)
        {
            int logIndex = LogView.AddLog();
            // Anything other than "succ", such as the empty result after a timeout, unchecks the
            // toggle so it does not show an action that failed.
            if (await ButtonUtils.Wait(toggleButton, Execute(1116, new Dictionary<string, string> { { "uid", Resource.Config.UID }, { "msg", msg } }, logIndex)) != "succ")
            {
                toggleButton.IsChecked = false;
            }
        }

        /// <summary>
        /// 指令调用 返回结果
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static async Task<string> Execute(int cmd, Dictionary<string, string> param, int logIndex)
        {
            // A start line is logged only for 1116 and 1127; other codes log only their outcome.
            if (cmd == 1116)
            {
                param.TryGetValue("msg", out string? msg);
                LogView.InfoLog("执行：" + msg + " ...", logIndex);
            }
            else if (cmd == 1127)
            {
                param.TryGetValue("item_id", out string? id);
                LogView.InfoLog("添加圣遗物：" + id + " ...", logIndex);
            }
            // Stays empty on a non-zero retcode or an exception; callers test only for "succ".
            string res = "";
            try
            {
                string responseText = await MUIPManager.GET(cmd, param);
                responseText = responseText.Replace("\n", "");
                JObject obj = JsonConvert.DeserializeObject<JObject>(responseText)!;
                int retcode = Convert.ToInt32(obj?["retcode"]?.ToString());
                string msg = "no msg";
                if (obj?["msg"] != null)
                {
                    msg = obj["msg"]!.ToString();
                }
                // Replaces two known server messages with readable explanations before they are
                // logged and shown.
                if (msg == "recv from nodeserver timeout")
                {
                    msg = "玩家不在游戏内，或未开启multiserver(特定指令)";
                }
                else if (msg == "RET_FAIL")
                {
                    msg = "指令有误";
                }
                if (retcode == 0)
                {
                    res = "succ";
                    LogView.SuccLog("成功", logIndex, true);
                    Snack.Success("执行成功");
                }
                else
                {
                    LogView.ErrorLog("失败", logIndex, true);
                    LogView.ErrorLog("原因：" + msg, logIndex);
                    LogView.ErrorLog("响应：" + responseText, logIndex);
                    Snack.Error("执行失败: " + msg);
                }
            }
            catch (Exception e)
            {
                LogView.ErrorLog("失败", logIndex, true);
                LogView.ErrorLog("原因：" + e.Message, logIndex);
                MessageDialog.Error("无法连接至MUIP服务\n请检查MUIP服务状态及相关配置");
            }
            return res;
        }

        /// <summary>
        /// 按列表执行
        /// </summary>
        /// <param name="button"></param>
        /// <param name="startMsg"></param>
        /// <param name="cmdList"></param>
        /// <param name="logIndex"></param>
        public static async void ExecuteByList(Button button, string startMsg, List<string> cmdList, int logIndex)
        {
            LogView.InfoLog(startMsg, logIndex);
            await ButtonUtils.Wait(button, ExecuteByList(cmdList, logIndex));
            LogView.InfoLog("执行完毕", logIndex);
        }

        /// <summary>
        /// 按列表执行
        /// </summary>
        /// <param name="cmdList"></param>
        /// <param name="logIndex"></param>
        /// <returns></returns>
        public static async Task<string> ExecuteByList(List<string> cmdList, int logIndex)
        {
            // Commands run one after another, each awaited. A failure is logged but does not stop
            // the loop, and "succ" is returned regardless.
            foreach (var cmd in cmdList)
            {
                await Execute(1116, new Dictionary<string, string> { { "uid", Resource.Config.UID }, { "msg", cmd } }, logIndex);
            }
            return "succ";
        }

        /// <summary>
        /// ExecuteSendMail
        /// </summary>
        /// <param name="param"></param>
        /// <param name="logIndex"></param>
        /// <returns></returns>
        public static async Task<string> ExecuteSendMail(Dictionary<string, string> param, int logIndex)
        {
            // The uid is used only in the snackbar text; if the key is missing, the text shows an
            // empty uid.
            param.TryGetValue("uid", out string? uid);
            try
            {
                string responseText = await MUIPManager.GET(1005, param);
                responseText = responseText.Replace("\n", "");
                JObject obj = JsonConvert.DeserializeObject<JObject>(responseText)!;
                if (Convert.ToInt32(obj?["retcode"]?.ToString()) == 0)
                {
                    Snack.Success("发送邮件至uid：" + uid + " 成功");
                    return "succ";
                }
                else
                {
                    Snack.Error("发送邮件至uid：" + uid + " 失败");
                    // On failure, the error text is returned rather than logged, so the caller
                    // decides where it goes.
                    return "响应：" + responseText;
                }
            }
            catch (Exception e)
            {
                MessageDialog.Error("无法连接至MUIP服务\n请检查MUIP服务状态及相关配置");
                return "原因：" + e.Message;
            }
        }
    }

    /// <summary>
    /// MUIPManager
    /// </summary>
    internal class MUIPManager
    {
        public static async Task<string> GET(int cmd, Dictionary<string, string> param)
        {
            UriBuilder hostUri = new(Resource.Config.MUIP_HOST + "/api");
            // Starts from any query already present in MUIP_HOST, or an empty collection if there
            // is none.
            NameValueCollection queryParam = HttpUtility.ParseQueryString(hostUri.Query);
            if (param != null)
            {
                foreach (var par in param)
                {
                    // Caller entries are copied first, so the fixed keys set below overwrite any
                    // entries with the same name.
                    queryParam[par.Key] = par.Value;
                }
            }
            queryParam["cmd"] = cmd.ToString();
            queryParam["region"] = Resource.Config.MUIP_TARGET_REGION;
            // The ticket is a fixed prefix, "@", and the current Unix time in seconds, so it
            // changes every second.
            queryParam["ticket"] = $"evreza@{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
            // The sign is computed over the encoded query of all entries so far plus a fixed key
            // suffix, before sign itself is added; anything added later is not covered by it.
            queryParam["sign"] = SHA($"{queryParam}MUIP_SIGN_KEY_PLACEHOLDER");
            hostUri.Query = queryParam.ToString();

            using HttpClient httpClient = new HttpClient();//发起请求
            // ToString percent-encodes with lowercase hex. The replacements below turn commas,
            // equals signs, colons and CRLF back into raw characters and uppercase the brace and
            // bracket escapes. This happens after signing, so the sent URL differs from the signed
            // text.
            string url = hostUri.ToString();
            url = url.Replace("%2c", ",");
            url = url.Replace("%3d", "=");
            url = url.Replace("%3a", ":");
            url = url.Replace("%0d%0a", "\n");
            url = url.Replace("%7b", "%7B");
            url = url.Replace("%7d", "%7D");
            url = url.Replace("%5b", "%5B");
            url = url.Replace("%5d", "%5D");
            using HttpResponseMessage responseMessage = await httpClient.GetAsync(url); //获取请求到的信息 是HTTP的响应报文
            string responseString = await responseMessage.Content.ReadAsStringAsync(); //将响应报文的内容读取出来 放到字符串中
            return responseString;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256 and writes two lowercase hex digits per byte, for
        /// example 0x0F becomes "0f", giving a 64-character string.
        /// </summary>
        private static string SHA(string str)
        {
            StringBuilder sb = new StringBuilder();
            using (SHA256 sha256 = SHA256.Create())
            {
                Encoding enc = Encoding.UTF8;
                byte[] result = sha256.ComputeHash(enc.GetBytes(str));
                foreach (byte b in result)
                    sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
