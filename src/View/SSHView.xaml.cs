/*
 * Edits SSH connection settings and uses SSH.NET to run shell commands on a remote Linux host, and
 * to start, stop, check and clear the logs of server processes under a configured game path. Most
 * button handlers set ButtonEnabled to false, open a log entry with LogView.AddLog, await a worker
 * through Wait, then report the outcome by log and snack. Each worker opens a connection with
 * ConnectAsync, runs commands through SendCommandAsync, and usually disposes the client with
 * Disconnect. All workers share the single sshClient field. Workers return "succ" on success;
 * otherwise they return an error text or a status message, which handlers classify by substring.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GM.Modal;
using static GM.Utils.ConfigUtils;
using static GM.Utils.ButtonUtils;
using static GM.Utils.CommonUtils;
using Renci.SshNet;
using static GM.Model.Resource;

namespace GM.View
{
    /// <summary>
    /// SSHView.xaml 的交互逻辑
    /// </summary>
    public partial class SSHView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The one client every worker uses. ConnectAsync disposes and replaces it. It is null
        /// until the first connect, and while it is null SendCommandAsync returns an empty string.
        /// </summary>
        private SshClient? sshClient;
        /// <summary>
        /// Set only by a successful TestSSHConnect and never reset in this class, so later test
        /// clicks only show a notice.
        /// </summary>
        private bool connectionTested;
        /// <summary>
        /// Backing field for ButtonEnabled. Handlers clear it while remote work runs and set it
        /// again when the work ends.
        /// </summary>
        private bool buttonEnabled;

        private string host = "";
        /// <summary>
        /// Like the other settings properties, the setter raises PropertyChanged, so bound inputs
        /// refresh when LoadConfig or GetGamePathAsync assigns a value.
        /// </summary>
        public string Host
        {
            get { return host; }
            set { host = value; OnPropertyChanged(nameof(Host)); }
        }

        private string port = "";
        /// <summary>
        /// Kept as text. ConnectAsync converts it with Convert.ToInt32, so non-numeric text comes
        /// back as the connection error message.
        /// </summary>
        public string Port
        {
            get { return port; }
            set { port = value; OnPropertyChanged(nameof(Port)); }
        }

        private string user = "";
        public string User
        {
            get { return user; }
            set { user = value; OnPropertyChanged(nameof(User)); }
        }

        private string password = "";
        public string Password
        {
            get { return password; }
            set { password = value; OnPropertyChanged(nameof(Password)); }
        }

        private string gamePath = "";
        /// <summary>
        /// Remote directory that holds one subfolder per server plus the logs folders. It is set by
        /// hand or by GetGamePathAsync, and persisted by SetGamePath.
        /// </summary>
        public string GamePath
        {
            get { return gamePath; }
            set { gamePath = value; OnPropertyChanged(nameof(GamePath)); }
        }

        public bool ButtonEnabled
        {
            get { return buttonEnabled; }
            set { buttonEnabled = value; OnPropertyChanged(nameof(ButtonEnabled)); }
        }

        public SSHView()
        {
            InitializeComponent();
            // Binding against the control itself lets the XAML refer to Host, Port, GamePath and
            // ButtonEnabled by name.
            DataContext = this;
        }

        public void LoadConfig()
        {
            Host = Config.SSH_HOST;
            Port = Config.SSH_PORT;
            User = Config.SSH_USER;
            Password = Config.SSH_PASSWORD;
            GamePath = Config.SSH_GAME_PATH;
            // Only the exact lowercase text "true" enables the buttons. Any other value, including
            // "True", leaves them disabled until a connection test succeeds.
            ButtonEnabled = Config.SSH_UNLOCK_BUTTON == "true";
        }

        /// <summary>
        /// Runs the text in txtCmd on the host through ExecuteAsync. It then writes each non-empty
        /// output line into one log entry, coloured where the line carries ANSI colour codes.
        /// </summary>
        private async void Execute(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtCmd.Text))
            {
                MessageDialog.Error("请输入要执行的命令");
                return;
            }

            ButtonEnabled = false;

            int logIndex = LogView.AddLog();

            LogView.InfoLog("执行: " + txtCmd.Text + " ...", logIndex);
            string res = await Wait((Button)sender, ExecuteAsync(txtCmd.Text), true);
            // ExecuteAsync prefixes connection failures with this marker, so a result containing
            // it takes the failure branch. Command output containing the same text also takes it.
            if (res.Contains("原因"))
            {
                LogView.ErrorLog("失败", logIndex, true);
                LogView.ErrorLog(res, logIndex);
                Snack.Error("失败", 2);
            }
            else
            {
                string[] lines = res.Split('\n');
                foreach (string line in lines)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        Match match = Regex.Match(line, @"\u001b(\[\d+m)(.*)\u001b(\[\d+m)$");
                        if (match.Success)
                        {
                            string tag = match.Groups[1].Value;
                            string writeText = match.Groups[2].Value.Trim();
                            Color color;
                            // Maps the eight standard ANSI foreground codes 30–37. Any other code,
                            // such as bold or bright colours, falls back to black.
                            switch (tag)
                            {
                                case "[30m":
                                    color = Colors.Black;
                                    break;
                                case "[31m":
                                    color = Colors.Red;
                                    break;
                                case "[32m":
                                    color = Colors.LimeGreen;
                                    break;
                                case "[33m":
                                    color = Colors.Goldenrod;
                                    break;
                                case "[34m":
                                    color = Colors.Blue;
                                    break;
                                case "[35m":
                                    color = Colors.Magenta;
                                    break;
                                case "[36m":
                                    color = Colors.DarkTurquoise;
                                    break;
                                case "[37m":
                                    color = Colors.White;
                                    break;
                                default:
                                    color = Colors.Black;
                                    break;
                            }
                            LogView.ColorLog(writeText, color, logIndex);
                        }
                        else
                        {
                            LogView.InfoLog(line, logIndex);
                        }
                    }
                }
                LogView.SuccLog("执行完毕", logIndex);
                Snack.Success("执行完毕", 2);
            }

            ButtonEnabled = true;
        }

        /// <summary>
        /// Connects, runs the command through a login shell, then disconnects. A connection error
        /// is returned with the "原因：" prefix that Execute looks for.
        /// </summary>
        private async Task<string> ExecuteAsync(string command)
        {
            string res = await ConnectAsync();
            if (res != "succ")
            {
                return "原因：" + res;
            }
            string cmdRes = await SendCommandAsync(command, true);
            Disconnect();
            return cmdRes;
        }

        /// <summary>
        /// Disposes any previous client first, so only one exists at a time. It then builds a new
        /// client and connects on the thread pool to keep the UI responsive. It returns "succ" or
        /// the exception message; a bad port text fails here in Convert.ToInt32. The field is
        /// assigned before Connect runs, so after a failure it holds an unconnected client until
        /// the next call replaces it.
        /// </summary>
        private async Task<string> ConnectAsync()
        {
            if (sshClient is not null)
            {
                sshClient.Dispose();
                sshClient = null;
            }
            try
            {
                sshClient = new SshClient(Host, Convert.ToInt32(Port), User, Password);
                await Task.Run(() =>
                {
                    sshClient.Connect();
                });
                return "succ";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The field is not cleared here. The next ConnectAsync disposes it again and replaces it.
        /// </summary>
        private void Disconnect()
        {
            sshClient?.Dispose();
        }

        #region 设置
        /// <summary>
        /// Validates the four fields and writes them through ModifyConfig under the SSH_* keys. It
        /// then updates the in-memory Config so a later LoadConfig sees the new values. No
        /// connection is attempted.
        /// </summary>
        private void SetSSHInfo(object sender, RoutedEventArgs e)
        {
            if (!CheckParam())
            {
                return;
            }

            int logIndex = LogView.AddLog();
            LogView.InfoLog("修改SSH配置...", logIndex);

            Dictionary<string, string> sshConfig = new()
            {
                { "SSH_HOST", Host },
                { "SSH_PORT", Port },
                { "SSH_USER", User },
                { "SSH_PASSWORD", Password }
            };
            ModifyConfig(sshConfig, logIndex);

            Config.SSH_HOST = Host;
            Config.SSH_PORT = Port;
            Config.SSH_USER = User;
            Config.SSH_PASSWORD = Password;
        }

        /// <summary>
        /// On success it marks the connection tested and enables the action buttons. The client is
        /// left connected; the next ConnectAsync disposes it.
        /// </summary>
        private async void TestSSHConnect(object sender, RoutedEventArgs e)
        {
            if (connectionTested)
            {
                Snack.Info("已进行过连接测试，无需再次测试", 2);
                return;
            }

            if (!CheckParam())
            {
                return;
            }

            int logIndex = LogView.AddLog();
            LogView.InfoLog("测试SSH连接...", logIndex);

            string res = await Wait(btnTestSSH, ConnectAsync());
            if (res == "succ")
            {
                connectionTested = true;
                ButtonEnabled = true;
                LogView.SuccLog("成功", logIndex, true);
                Snack.Success("SSH连接成功", 2);
            }
            else
            {
                LogView.ErrorLog("失败", logIndex, true);
                LogView.ErrorLog("原因：" + res, logIndex);
                Snack.Error("SSH连接失败,详情见日志", 2);
            }
        }

        /// <summary>
        /// When GetGamePathAsync succeeds, GamePath has already been assigned. SetGamePath then
        /// persists it under the same log entry.
        /// </summary>
        public async void AutoSetGamePath(object sender, RoutedEventArgs e)
        {
            ButtonEnabled = false;

            int logIndex = LogView.AddLog();
            LogView.InfoLog("查找游戏服务路径...", logIndex);

            string res = await Wait((Button)sender, GetGamePathAsync(), true);
            if (res == "succ")
            {
                LogView.SuccLog("成功", logIndex, true);
                SetGamePath(logIndex);
                Snack.Success("已自动设置服务路径", 2);
            }
            else
            {
                LogView.ErrorLog("失败", logIndex, true);
                LogView.ErrorLog("原因：" + res, logIndex);
                Snack.Error("未找到游戏服务路径，请自行设置", 2);
            }

            ButtonEnabled = true;
        }

        public void SetGamePath(object sender, RoutedEventArgs e)
        {
            int logIndex = LogView.AddLog();
            SetGamePath(logIndex);
        }

        /// <summary>
        /// Persists GamePath under SSH_GAME_PATH and mirrors it into Config. The overload above
        /// only supplies a fresh log entry.
        /// </summary>
        public void SetGamePath(int logIndex)
        {
            ModifyConfig("SSH_GAME_PATH", GamePath, logIndex);

            Config.SSH_GAME_PATH = GamePath;
        }

        /// <summary>
        /// Searches the whole remote filesystem for directories named gameserver and takes the
        /// first output line. If that line ends with "/gameserver", its parent becomes the game
        /// path: "/opt/srv/gameserver" gives "/opt/srv". Empty output splits to a single empty
        /// string, which fails EndsWith and returns the not-found text.
        /// </summary>
        public async Task<string> GetGamePathAsync()
        {
            string res = await ConnectAsync();
            if (res != "succ")
            {
                return res;
            }

            string findRes = await SendCommandAsync("find / -type d -name gameserver");
            string serverPath = findRes.Split('\n')[0];
            string endTag = @"/gameserver";
            if (serverPath.EndsWith(endTag))
            {
                int index = serverPath.LastIndexOf(endTag);
                if (index >= 0)
                {
                    GamePath = serverPath[..index];
                    Disconnect();
                    return "succ";
                }
            }
            Disconnect();
            return "未找到路径";
        }
        #endregion

        #region 服务
        /// <summary>
        /// The value becomes the second field of the -i argument in StartSingleServerAsync;
        /// gateserver starts with "-i 9001.1.1.1". The negative values select a different start
        /// command: -1 for the jar launch, -2 for no argument. Unknown names fall back to 2, the
        /// same as gameserver.
        /// </summary>
        private static int GetIpIndex(string server)
        {
            return server switch
            {
                "gateserver" => 1,
                "gameserver" => 2,
                "nodeserver" => 3,
                "dbgate" => 4,
                "dispatch" => 5,
                "muipserver" => 6,
                "multiserver" => 7,
                "oaserver" => 9,
                "sdkserver" => -1,
                "convertserver" => -2,
                _ => 2,
            };
        }

        private string GetServerName()
        {
            // Reads the Content of the selected ListBoxItem in radioServerType. Empty content
            // defaults to gameserver.
            string? serverName = ((ListBoxItem)radioServerType.SelectedItem).Content.ToString();
            if (string.IsNullOrEmpty(serverName))
            {
                return "gameserver";
            }
            return serverName;
        }

        public async void StartServer(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(GamePath))
            {
                MessageDialog.Error("未设置服务路径");
                return;
            }

            ButtonEnabled = false;
            string serverName = GetServerName();
            int logIndex = LogView.AddLog();

            LogView.InfoLog("启动 " + serverName + " ...", logIndex);
            // The worker's text is classified by substring. "无需启动" means the server was already
            // running, "正在运行" means it started and is running, and anything else is an error, such
            // as a missing binary, a stopped process after the check, or a connection failure.
            string res = await Wait((Button)sender, StartServerAsync(serverName, logIndex), true);
            if (res.Contains("无需启动"))
            {
                LogView.SuccLog(res, logIndex, true);
                Snack.Success(serverName + " 正在运行，无需启动", 2);
            }
            else if (res.Contains("正在运行"))
            {
                LogView.SuccLog(res, logIndex);
                Snack.Success("启动成功", 2);
            }
            else
            {
                LogView.ErrorLog(res, logIndex);
                Snack.Error("启动失败", 2);
            }
            ButtonEnabled = true;
        }

        public void StartAll(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(GamePath))
            {
                MessageDialog.Error("未设置服务路径");
                return;
            }

            // The action runs only after confirmation. The 20-second snack covers the fixed pauses
            // in StartAllAsync.
            MessageDialog.Confirm("是否要一键启动基础服务？", async () =>
            {
                ButtonEnabled = false;

                int logIndex = LogView.AddLog();
                LogView.InfoLog("启动基础服务 ...", logIndex);
                Snack.Info("正在启动...", 20);
                string res = await Wait((Button)sender, StartAllAsync(logIndex), true);
                // On success the status check that StartAllAsync began is still running, and it
                // re-enables the buttons when it ends.
                if (res != "succ")
                {
                    LogView.ErrorLog("失败", logIndex, true);
                    LogView.ErrorLog("原因：" + res, logIndex);
                    Snack.Error("启动失败", 2);
                    ButtonEnabled = true;
                }
            });
        }

        /// <summary>
        /// Starts the servers in a fixed order, pausing 5 s after dispatch and nodeserver, 2 s
        /// after gateserver and 5 s at the end. The work runs on the thread pool so Thread.Sleep
        /// does not block the UI. Each StartSingleServerAsync result is ignored, so a missing
        /// binary does not stop the sequence.
        /// </summary>
        public async Task<string> StartAllAsync(int logIndex)
        {
            string res = await ConnectAsync();
            if (res != "succ")
            {
                return res;
            }

            await Task.Run(async () =>
            {
                await StartSingleServerAsync("dispatch");
                await StartSingleServerAsync("nodeserver");
                Thread.Sleep(5000);
                await StartSingleServerAsync("dbgate");
                await StartSingleServerAsync("gameserver");
                await StartSingleServerAsync("gateserver");
                Thread.Sleep(2000);
                await StartSingleServerAsync("convertserver");
                await StartSingleServerAsync("sdkserver");
                Thread.Sleep(5000);
            });

            // A detached Button satisfies the cast in StatusAll, and the same logIndex keeps the
            // status lines in this entry. StatusAll is async void and opens its own connection, so
            // "succ" is returned before the checks finish.
            StatusAll(new Button(), logIndex);

            return "succ";
        }

        public async Task<string> StartServerAsync(string serverName, int logIndex)
        {
            string res = await ConnectAsync();
            if (res != "succ")
            {
                return res;
            }

            // An empty string means the start command was sent. Any other text, whether a missing
            // binary or already running, is returned at once.
            string statusMsg = await StartSingleServerAsync(serverName);
            if (statusMsg != string.Empty)
            {
                Disconnect();
                return statusMsg;
            }

            UpdateUI(() =>
            {
                LogView.InfoLog("已尝试启动 " + serverName + ", 5s后将检查其运行状态", logIndex);
            });

            Snack.Info("已尝试启动 " + serverName + ", 5s后将检查其运行状态", 2);

            // Task.Run unwraps the returned task, so check holds the status text from a check made
            // 5 s after the start command.
            string check = await Task.Run(() =>
            {
                Thread.Sleep(5000);
                return CheckServerStatusAsync(serverName);
            });
            Disconnect();
            return check;
        }

        /// <summary>
        /// First confirms the binary exists by listing it, adding ".jar" for sdkserver; empty
        /// output counts as missing. It then returns early if the server already runs. Otherwise it
        /// starts the server with nohup, output discarded and '&amp;', so the remote command
        /// returns immediately. For gameserver under /opt/srv this sends cd
        /// '/opt/srv/gameserver';nohup ./gameserver -i 9001.2.1.1 &gt;/dev/null 2&gt;&amp;1 &amp;.
        /// </summary>
        private async Task<string> StartSingleServerAsync(string serverName)
        {
            int ipIndex = GetIpIndex(serverName);
            string serverPath = GamePath + "/" + serverName;
            string checkCommand = "ls -f " + ShellQuote(serverPath + "/" + serverName);
            if (ipIndex == -1 || serverName == "sdkserver")
            {
                checkCommand += ".jar";
            }

            string checkRes = await SendCommandAsync(checkCommand);
            if (checkRes == string.Empty)
            {
                return serverPath + "/" + serverName + " 不存在";
            }

            string oldStatusMsg = await CheckServerStatusAsync(serverName);
            if (oldStatusMsg.Contains("正在运行"))
            {
                return "无需启动\n" + oldStatusMsg;
            }

            string startCommand = $"cd {ShellQuote(serverPath)};nohup ./{serverName} -i 9001.{ipIndex}.1.1 >/dev/null 2>&1 &";
            if (ipIndex == -1 || serverName == "sdkserver")
            {
                startCommand = $"cd {ShellQuote(serverPath)};nohup java -jar {serverName}.jar >/dev/null 2>&1 &";
            }
            else if (ipIndex == -2 || serverName == "convertserver")
            {
                startCommand = $"cd {ShellQuote(serverPath)};nohup ./{serverName} >/dev/null 2>&1 &";
            }

            // requireLogin wraps the command in "bash -l -c", so the login shell's profile applies
            // to the started process.
            await SendCommandAsync(startCommand, true);
            return string.Empty;
        }

        /// <summary>
        /// Connects, checks one server and disconnects, all on the thread pool. Both "正在运行"
        /// (running) and "未在运行" (not running) count as a completed check; any other text is a
        /// failure reason.
        /// </summary>
        public async void StatusServer(object sender, RoutedEventArgs e)
        {
            ButtonEnabled = false;
            string serverName = GetServerName();
            int logIndex = LogView.AddLog();

            LogView.InfoLog("检查 " + serverName + " 状态...", logIndex);
            string res = await Wait((Button)sender, Task.Run(async () =>
            {
                string res = await ConnectAsync();
                if (res != "succ")
                {
                    return res;
                }

                string checkRes = await CheckServerStatusAsync(serverName);

                Disconnect();
                return checkRes;
            }), true);
            if (res.Contains("正在运行"))
            {
                LogView.SuccLog("成功", logIndex, true);
                LogView.SuccLog(res, logIndex);
                Snack.Success(serverName + " 正在运行", 2);
            }
            else if (res.Contains("未在运行"))
            {
                LogView.SuccLog("成功", logIndex, true);
                LogView.ErrorLog(res, logIndex);
                Snack.Error(serverName + " 未在运行", 2);
            }
            else
            {
                LogView.ErrorLog("失败", logIndex, true);
                LogView.ErrorLog("原因：" + res, logIndex);
                Snack.Error("检查失败", 2);
            }

            ButtonEnabled = true;
        }

        public void StatusAll(object sender, RoutedEventArgs e)
        {
            StatusAll(sender, -1);
        }

        /// <summary>
        /// A logIndex of -1 means a new log entry is opened. StartAllAsync passes its own entry so
        /// the results join it. sender must be a Button because of the cast passed to Wait.
        /// </summary>
        public async void StatusAll(object sender, int logIndex = -1)
        {
            ButtonEnabled = false;
            if (logIndex == -1)
            {
                logIndex = LogView.AddLog();
            }

            LogView.InfoLog("检查所有服务状态...", logIndex);
            string res = await Wait((Button)sender, Task.Run(async () =>
            {
                string res = await ConnectAsync();
                if (res != "succ")
                {
                    return res;
                }

                // Ten names, reported in this order. The loop runs on the thread pool, so each
                // result is posted to the UI through UpdateUI.
                string[] serverList = { "gateserver", "gameserver", "nodeserver", "dbgate", "dispatch", "convertserver", "sdkserver", "muipserver", "multiserver", "oaserver" };
                foreach (string serverName in serverList)
                {
                    string statusMsg = await CheckServerStatusAsync(serverName);
                    UpdateUI(() =>
                    {
                        if (statusMsg.Contains("正在运行"))
                        {
                            LogView.SuccLog(statusMsg, logIndex);
                        }
                        else
                        {
                            // Pads the name like CheckServerStatusAsync does, so "not running"
                            // lines line up with running ones.
                            string nameSpec = serverName + "\t";
                            if (serverName.Length < 9)
                            {
                                nameSpec += "\t";
                            }
                            LogView.ErrorLog(nameSpec + "未在运行", logIndex);
                        }
                    });
                }

                Disconnect();
                return "succ";
            }), true);
            if (res == "succ")
            {
                Snack.Success("查询完毕,请前往\"日志页面\"查看", 2);
            }
            else
            {
                LogView.ErrorLog("失败", logIndex, true);
                LogView.ErrorLog("原因：" + res, logIndex);
                Snack.Error("查询失败", 2);
            }

            ButtonEnabled = true;
        }

        /// <summary>
        /// Names shorter than 9 characters get a second tab so the columns line up: "dbgate"
        /// becomes "dbgate\t\t", while "gameserver" gets one tab.
        /// </summary>
        public async Task<string> CheckServerStatusAsync(string serverName)
        {
            string nameSpec = serverName + "\t";
            if (serverName.Length < 9)
            {
                nameSpec += "\t";
            }

            // pgrep -f matches the name anywhere in a process's full command line. Only the first
            // PID line is used.
            string pidRes = await SendCommandAsync("pgrep -f " + serverName);
            if (pidRes != string.Empty && int.TryParse(pidRes.Split("\n")[0], out int pid))
            {
                string runMsg = $"{nameSpec}正在运行\tPID: {pid}";
                string procRes = await SendCommandAsync($"ps -p {pid} -o %cpu,rss= | awk 'NR > 1 {{ cpu_sum += $1; mem_sum += $2 }} END {{ print cpu_sum, mem_sum }}'");
                if (procRes != string.Empty)
                {
                    string cpu = procRes.Split('\n')[0].Split(' ')[0];
                    string memText = procRes.Split('\n')[0].Split(' ')[1];
                    if (double.TryParse(memText, out double mem))
                    {
                        // Converts KiB to MB, and to GB above 1024 MB. For example, 2,516,582 KiB
                        // is 2457.6 MB, which is shown as "2.4 GB".
                        mem /= 1024;
                        memText = $"{mem:F1} MB";
                        if (mem > 1024)
                        {
                            memText = $"{mem / 1024:F1} GB";
                        }
                        runMsg += "\tREM: " + memText;
                    }
                    if (double.TryParse(cpu, out double cpuUsage))
                    {
                        runMsg += $"\tCPU: {cpuUsage}";
                    }
                }
                return runMsg;
            }
            return nameSpec + "未在运行";
        }

        private void StopAll(object sender, RoutedEventArgs e)
        {
            MessageDialog.Confirm("是否要关闭所有服务？", async () =>
            {
                ButtonEnabled = false;

                int logIndex = LogView.AddLog();
                LogView.InfoLog("关闭所有服务 ...");

                Snack.Info("正在关闭...", 15);
                string res = await Wait((Button)sender, StopAllAsync(logIndex), true);
                if (res == "succ")
                {
                    LogView.SuccLog("执行完毕");
                    Snack.Success("已全部关闭", 2);
                }
                else
                {
                    LogView.ErrorLog("失败", logIndex, true);
                    LogView.ErrorLog("原因：" + res, logIndex);
                    Snack.Error("关闭失败", 2);
                }

                ButtonEnabled = true;
            });
        }

        /// <summary>
        /// Starts all ten stops at once over the shared client and awaits them together. Each stop
        /// can take up to 15 s before it forces a kill, which matches the 15-second snack in
        /// StopAll.
        /// </summary>
        private async Task<string> StopAllAsync(int logIndex)
        {
            string res = await ConnectAsync();
            if (res != "succ")
            {
                return res;
            }

            await Task.WhenAll(new List<Task>
            {
                StopSingleServerAsync("gameserver", logIndex),
                StopSingleServerAsync("gateserver", logIndex),
                StopSingleServerAsync("nodeserver", logIndex),
                StopSingleServerAsync("dbgate", logIndex),
                StopSingleServerAsync("dispatch", logIndex),
                StopSingleServerAsync("multiserver", logIndex),
                StopSingleServerAsync("muipserver", logIndex),
                StopSingleServerAsync("oaserver", logIndex),
                StopSingleServerAsync("convertserver", logIndex),
                StopSingleServerAsync("sdkserver", logIndex),
            });

            Disconnect();
            return "succ";
        }

        /// <summary>
        /// Only failures are reported here. Success messages come from StopSingleServerAsync,
        /// called with showSnack set to true.
        /// </summary>
        private async void StopServer(object sender, RoutedEventArgs e)
        {
            ButtonEnabled = false;

            string serverName = GetServerName();
            int logIndex = LogView.AddLog();

            LogView.InfoLog("关闭 " + serverName + " ...", logIndex);
            string res = await Wait((Button)sender, StopServerAsync(serverName, logIndex), true);
            if (res != "succ")
            {
                LogView.ErrorLog("失败", logIndex, true);
                LogView.ErrorLog("原因：" + res, logIndex);
                Snack.Error("关闭失败", 2);
            }

            ButtonEnabled = true;
        }

        private async Task<string> StopServerAsync(string serverName, int logIndex)
        {
            string res = await ConnectAsync();
            if (res != "succ")
            {
                return res;
            }

            await StopSingleServerAsync(serverName, logIndex, true);

            Disconnect();
            return "succ";
        }

        /// <summary>
        /// Sends SIGTERM to the first PID that pgrep lists. It then polls pgrep every 1.5 s for up
        /// to 15 s, and sends SIGKILL to the same PID if matches remain. A process that exits after
        /// 4 s is seen at the fourth poll, about 4.5 s in. If no PID is found, it logs "not
        /// running" and returns an empty string, which callers ignore.
        /// </summary>
        private async Task<string> StopSingleServerAsync(string serverName, int logIndex, bool showSnack = false)
        {
            string pidRes = await SendCommandAsync("pgrep -f " + serverName);
            if (pidRes == string.Empty || !int.TryParse(pidRes.Split('\n')[0], out int pid))
            {
                LogView.ErrorLog(serverName + " 未在运行", logIndex);
                return string.Empty;
            }
            await SendCommandAsync($"kill -15 {pid}");

            if (showSnack)
            {
                Snack.Warn("等待 " + serverName + " 关闭...", 15);
            }
            LogView.SuccLog($"已向 {serverName} ({pid}) 发送关闭信号", logIndex);
            bool serverClosed = false;
            DateTime startTime = DateTime.Now;
            await Task.Run(async () =>
            {
                while ((DateTime.Now - startTime).TotalSeconds < 15)
                {
                    string res = await SendCommandAsync("pgrep -f " + serverName);
                    // Empty pgrep output means no process matches the name any longer.
                    if (string.IsNullOrEmpty(res))
                    {
                        serverClosed = true;
                        // The poll loop runs on the thread pool, so log and snack updates are
                        // posted through UpdateUI.
                        UpdateUI(() =>
                        {
                            LogView.SuccLog("已关闭 " + serverName, logIndex);
                            if (showSnack)
                            {
                                Snack.Success("已关闭 " + serverName, 2);
                            }
                        });
                        break;
                    }
                    UpdateUI(() =>
                    {
                        LogView.WarnLog("等待 " + serverName + " 关闭...", logIndex);
                    });
                    Thread.Sleep(1500);
                }
            });

            if (!serverClosed)
            {
                await SendCommandAsync($"kill -9 {pid}");
                LogView.SuccLog("等待超时，已强制关闭 " + serverName, logIndex);
                if (showSnack)
                {
                    Snack.Success("等待超时，已强制关闭 " + serverName, 2);
                }
            }

            return "succ";
        }

        public void ClearLogs(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(GamePath))
            {
                MessageDialog.Error("未设置服务路径");
                return;
            }

            // Clearing is destructive, so it runs only after the confirmation callback. GamePath
            // must be set first.
            MessageDialog.Confirm("确定要清理日志吗?", async () =>
            {
                ButtonEnabled = false;
                int logIndex = LogView.AddLog();

                LogView.InfoLog("计算日志总大小...", logIndex);
                string res = await Wait((Button)sender, ClearLogsAsync(logIndex), true);
                if (res != "succ")
                {
                    LogView.ErrorLog("失败", logIndex, true);
                    LogView.ErrorLog("原因：" + res, logIndex);
                    Snack.Error("清理失败", 2);
                }
                ButtonEnabled = true;
            });
        }

        /// <summary>
        /// Reports each log folder's size from the first tab-separated field of "du -sh". A folder
        /// whose output has no tab is marked as not found. The method stops only when both folders
        /// are missing; otherwise it deletes the contents of both.
        /// </summary>
        public async Task<string> ClearLogsAsync(int logIndex)
        {
            string res = await ConnectAsync();
            if (res != "succ")
            {
                return res;
            }

            bool gameLogsMissing = false, sdkLogsMissing = false;
            string gameSize = await SendCommandAsync("du -sh " + ShellQuote(GamePath + "/logs"));
            LogView.InfoLog(GamePath + "/logs: ", logIndex);
            if (!string.IsNullOrEmpty(gameSize) && gameSize.Contains('\t'))
            {
                LogView.SuccLog(gameSize.Split('\t')[0], logIndex, true);
            }
            else
            {
                gameLogsMissing = true;
                LogView.ErrorLog("获取失败", logIndex, true);
            }

            string sdkSize = await SendCommandAsync("du -sh " + ShellQuote(GamePath + "/sdkserver/logs"));
            LogView.InfoLog(GamePath + "/sdkserver/logs: ", logIndex);
            if (!string.IsNullOrEmpty(sdkSize) && sdkSize.Contains('\t'))
            {
                LogView.SuccLog(sdkSize.Split('\t')[0], logIndex, true);
            }
            else
            {
                sdkLogsMissing = true;
                LogView.ErrorLog("获取失败", logIndex, true);
            }

            if (gameLogsMissing && sdkLogsMissing)
            {
                return "未找到日志存放位置";
            }

            LogView.WarnLog("正在清理...", logIndex);
            await SendCommandAsync($"rm -rf {ShellQuote(GamePath)}/logs/* {ShellQuote(GamePath)}/sdkserver/logs/*");
            LogView.SuccLog("清理成功", logIndex);
            Snack.Success("清理成功", 2);

            Disconnect();

            return "succ";
        }
        #endregion

        private bool CheckParam()
        {
            // All four connection fields must be non-empty. The port format is not checked here;
            // the conversion in ConnectAsync reports it.
            if (string.IsNullOrEmpty(Host) || string.IsNullOrEmpty(Port) || string.IsNullOrEmpty(User) || string.IsNullOrEmpty(Password))
            {
                MessageDialog.Error("存在未填写的设置项");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps the value in single quotes and replaces each inner quote with '\'' (close, escaped
        /// quote, reopen). For example, a'b becomes 'a'\''b'.
        /// </summary>
        private static string ShellQuote(string value)
        {
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// RunCommand blocks, so it runs on the thread pool. Only the command's Result text is
        /// returned. A null client gives an empty string, and an exception is returned as its
        /// message, which callers receive like ordinary output. With requireLogin the command is
        /// placed inside double quotes after "bash -l -c", and any single-quoted paths stay intact
        /// inside them.
        /// </summary>
        public async Task<string> SendCommandAsync(string command, bool requireLogin = false)
        {
            try
            {
                if (requireLogin)
                {
                    command = $"bash -l -c \"{command}\"";
                }
                SshCommand? sshCmd = await Task.Run(() =>
                 {
                     return sshClient?.RunCommand(command);
                 });
                string res = string.Empty;
                if (sshCmd is not null)
                {
                    res = sshCmd.Result;
                }
                return res;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises the event that keeps the bound inputs and button states in step with the property
        /// values.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
