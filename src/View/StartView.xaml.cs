/*
 * Keeps four launch paths (game, mod, plugin, other) that the control's XAML binds to, using the
 * control itself as the binding source. LoadConfig copies the saved values from Config into the
 * properties. Each Set*Path handler lets the user pick a file; a chosen path updates the property,
 * goes to ConfigUtils.ModifyConfig under a new log index, and is then written into Config. Each
 * Start* handler passes its current path to StartProcess, which launches the file through the
 * shell and reports the result through Snack messages and LogView error entries.
 */
using static GM.Model.Resource;
using GM.Utils;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;

namespace GM.View
{
    /// <summary>
    /// StartView.xaml 的交互逻辑
    /// </summary>
    public partial class StartView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Paths start as empty strings, so bindings show blank text until LoadConfig or a picker
        /// sets them.
        /// </summary>
        private string exePathGame = "";
        private string exePathMod = "";
        private string exePathPlug = "";
        private string exePathOther = "";

        // 可以绑定的属性
        public string ExePathGame
        {
            get { return exePathGame; }
            // Each setter raises PropertyChanged on every assignment, even when the value is
            // unchanged.
            set { exePathGame = value; OnPropertyChanged(nameof(ExePathGame)); }
        }

        public string ExePathMod
        {
            get { return exePathMod; }
            set { exePathMod = value; OnPropertyChanged(nameof(ExePathMod)); }
        }

        public string ExePathPlug
        {
            get { return exePathPlug; }
            set { exePathPlug = value; OnPropertyChanged(nameof(ExePathPlug)); }
        }

        public string ExePathOther
        {
            get { return exePathOther; }
            set { exePathOther = value; OnPropertyChanged(nameof(ExePathOther)); }
        }

        public StartView()
        {
            InitializeComponent();
            // Makes the ExePath* bindings resolve against this control's own properties.
            this.DataContext = this;
        }

        // 从配置加载启动路径
        public void LoadConfig()
        {
            // The constructor does not call this, so the paths stay empty until the owner calls
            // it.
            ExePathGame = Config.EXE_PATH_GAME;
            ExePathMod = Config.EXE_PATH_MOD;
            ExePathPlug = Config.EXE_PATH_PLUG;
            ExePathOther = Config.EXE_PATH_OTHER;
        }

        // 设置游戏启动 Exe 的路径
        private void SetGamePath(object sender, MouseButtonEventArgs e)
        {
            // An empty result means the dialog was cancelled, so the old path, the log and the
            // config are all left untouched.
            string path = GetPath();
            if (!string.IsNullOrEmpty(path))
            {
                ExePathGame = path;
                int logIndex = LogView.AddLog();
                // The config key is passed before Config.EXE_PATH_GAME is updated, so if
                // ModifyConfig throws, the in-memory value stays old while the bound property
                // already shows the new path.
                ConfigUtils.ModifyConfig("EXE_PATH_GAME", ExePathGame, logIndex);
                Config.EXE_PATH_GAME = ExePathGame;
            }
        }

        /// <summary>
        /// Same flow as SetGamePath, using the EXE_PATH_MOD key.
        /// </summary>
        private void SetModPath(object sender, MouseButtonEventArgs e)
        {
            string path = GetPath();
            if (!string.IsNullOrEmpty(path))
            {
                ExePathMod = path;
                int logIndex = LogView.AddLog();
                ConfigUtils.ModifyConfig("EXE_PATH_MOD", ExePathMod, logIndex);
                Config.EXE_PATH_MOD = ExePathMod;
            }
        }

        /// <summary>
        /// Same flow as SetGamePath, using the EXE_PATH_PLUG key.
        /// </summary>
        private void SetPlugPath(object sender, MouseButtonEventArgs e)
        {
            string path = GetPath();
            if (!string.IsNullOrEmpty(path))
            {
                ExePathPlug = path;
                int logIndex = LogView.AddLog();
                ConfigUtils.ModifyConfig("EXE_PATH_PLUG", ExePathPlug, logIndex);
                Config.EXE_PATH_PLUG = ExePathPlug;
            }
        }

        /// <summary>
        /// Same flow as SetGamePath, using the EXE_PATH_OTHER key.
        /// </summary>
        private void SetOtherPath(object sender, MouseButtonEventArgs e)
        {
            string path = GetPath();
            if (!string.IsNullOrEmpty(path))
            {
                ExePathOther = path;
                int logIndex = LogView.AddLog();
                ConfigUtils.ModifyConfig("EXE_PATH_OTHER", ExePathOther, logIndex);
                Config.EXE_PATH_OTHER = ExePathOther;
            }
        }

        private static string GetPath()
        {
            // The first filter entry limits the list to .exe files, but the second still lets any
            // file be chosen.
            var openFileDialog = new OpenFileDialog
            {
                Filter = "应用|*.exe|所有文件|*.*"
            };

            // 显示打开文件对话框
            bool? result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only true means a file was picked; false or
            // null both give an empty string.
            if (result is true) return openFileDialog.FileName;
            return string.Empty;
        }

        // 启动游戏
        private void StartGame(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uses whatever the property holds now, so a path never set is empty and gets reported
            // as a missing file.
            StartProcess(ExePathGame);
        }

        // 启动 Mod
        private void StartMod(object sender, System.Windows.RoutedEventArgs e)
        {
            StartProcess(ExePathMod);
        }

        // 启动插件
        private void StartPlug(object sender, System.Windows.RoutedEventArgs e)
        {
            StartProcess(ExePathPlug);
        }

        // 启动其他程序
        private void StartOther(object sender, System.Windows.RoutedEventArgs e)
        {
            StartProcess(ExePathOther);
        }

        /// <summary>
        /// 运行进程
        /// </summary>
        /// <param name="path">进程的完全限定路径</param>
        private static void StartProcess(string path)
        {
            // The info message is shown before the file check, so it appears even when the launch
            // then fails.
            Snack.Info("正在启动...");
            // File.Exists returns false for empty or invalid paths instead of throwing, so those
            // cases reach the else branch.
            try
            {
                // 检查文件是否存在
                if (File.Exists(path))
                {
                    // 设置进程启动信息
                    ProcessStartInfo startInfo = new()
                    {
                        FileName = path,
                        UseShellExecute = true,
                        Verb = "OPEN",
                        WorkingDirectory = Path.GetDirectoryName(path)
                    };

                    /*
                         使用 shell 执行文件时，不能重定向输出
                         当 UseShellExecute 为 true 时，RedirectStandardError、RedirectStandardInput 或 RedirectStandardOutput 不支持
                    */
                    //启动进程
                    Process.Start(startInfo);

                    // Success only means Process.Start returned without throwing; the started
                    // program can still fail afterwards.
                    Snack.Success("启动成功");
                }
                else
                {
                    int logIndex = LogView.AddLog();
                    LogView.ErrorLog("文件不存在：" + path, logIndex);
                    Snack.Error("文件不存在，启动失败");
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, without the stack trace.
                int logIndex = LogView.AddLog();
                LogView.ErrorLog("启动时发生错误：" + ex.Message, logIndex);
                Snack.Error("启动时发生错误，详见日志");
            }
        }

        // 事件处理程序触发了它 PropertyChanged
        public event PropertyChangedEventHandler? PropertyChanged;

        // 方法来调用 PropertyChanged 事件
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // The null-conditional call skips raising the event when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
    }
}
