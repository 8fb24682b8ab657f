/*
 * Fetches the project's latest GitHub release and compares its tag with this assembly's version.
 * When the release is newer, it logs the download link and a list of mirror links built from it,
 * then asks the user whether to open the first mirror link in the default browser. Otherwise it
 * reports that the app is current. Network errors and unparsable tags end in the same error log
 * and snackbar.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Media;

using GM.Modal;
using GM.View;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GM.Utils;

internal class Update
{
	/// <summary>
	/// Declared async void, so callers cannot await or observe it; errors inside the try are
	/// reported here rather than thrown.
	/// </summary>
	public static async void Check()
	{
		var logIndex = LogView.AddLog();
		LogView.InfoLog("检查更新...", logIndex);
		var url = "https://api.github.com/repos/obtera/hk4e-GM/releases/latest";
		using var httpClient = new System.Net.Http.HttpClient();
		httpClient.DefaultRequestHeaders.Add("User-Agent", "hk4e-GM");
		try
		{
			var response = await httpClient.GetAsync(url);
			var releaseJson = await response.Content.ReadAsStringAsync();
			var releaseInfo = JsonConvert.DeserializeObject<JObject>(releaseJson.Replace("\n", ""));
			var latestTag = releaseInfo?["tag_name"]?.ToString();
			var downloadUrl = releaseInfo?["assets"]?[0]?["browser_download_url"]?.ToString();
			// A missing tag or a missing asset URL is reported as a failure without comparing
			// versions.
			if (latestTag == null || downloadUrl == null)
			{
				LogView.ErrorLog("失败", logIndex, true);
				LogView.ErrorLog("可自行前往仓库查看是否有更新：\n" + "https://github.com/obtera/hk4e-GM/releases",
					logIndex);
				Snack.Error("获取最新版本失败");
				return;
			}

			var accDownloadUrlList = new List<string>
			{
				"https://gh.ddlc.top/" + downloadUrl,
				downloadUrl?.Replace("github.com", "download.yzuu.cf"),
				downloadUrl?.Replace("https://", "https://cors.isteed.cc/"),
				downloadUrl?.Replace("github.com", "download.njuu.cf"),
				"https://ghproxy.com/" + downloadUrl,
				"http://gh-proxy.com/" + downloadUrl
			};

			var currVersion = Assembly.GetExecutingAssembly().GetName().Version;
			// The first character of the tag is dropped, so a tag "v1.4.0" gives "1.4.0"; an empty
			// remainder falls back to "1.0.0", and text that Version cannot parse throws into the
			// catch below.
			var latestVersionText = latestTag?[1..];
			if (string.IsNullOrEmpty(latestVersionText)) latestVersionText = "1.0.0";
			var latestVersion = new Version(latestVersionText);

			if (CompareVersion(currVersion, latestVersion))
			{
				LogView.SuccLog("新版本可用！", logIndex, true);
				LogView.InfoLog("下载地址：", logIndex);
				LogView.ColorLog("- " + downloadUrl, Colors.Gray, logIndex);
				LogView.InfoLog("公益加速源：", logIndex);
				accDownloadUrlList.ForEach(url =>
				{
					LogView.ColorLog("- " + url, Colors.Gray, logIndex);
				});
				MessageDialog.Confirm("检测到新版本，是否前往下载？", () =>
				{
					Process.Start(new ProcessStartInfo
					{
						FileName = accDownloadUrlList[0], UseShellExecute = true
					});
				});
			}
			else
			{
				LogView.SuccLog("当前已是最新版本", logIndex, true);
				Snack.Success("当前已是最新版本", 2);
			}
		}
		catch
		{
			LogView.ErrorLog("失败", logIndex, true);
			LogView.ErrorLog("可自行前往仓库查看是否有更新：\n" + "https://github.com/obtera/hk4e-GM/releases", logIndex);
			Snack.Error("获取最新版本失败");
		}
	}

	/// <summary>
	///     比较版本
	/// </summary>
	/// <param name="currVersion">当前版本号</param>
	/// <param name="latestVersion">最新版本号</param>
	public static bool CompareVersion(Version currVersion, Version latestVersion)
	{
		return currVersion.CompareTo(latestVersion) == -1;
	}
}
