/*
 * Reads and writes config.json in the application's base directory. LoadConfig creates the file
 * with defaults when it is missing, then copies each key into the shared Config, using a built-in
 * default for any absent key, and runs the callback once every field is set. The two ModifyConfig
 * overloads re-read the whole file, overwrite or add the given keys, keep all other keys and
 * rewrite it indented, reporting to the log entry at logIndex and a snackbar. GenerateConfigFile
 * writes the same keys and defaults that LoadConfig falls back to.
 */
using System;
using System.Collections.Generic;
using System.IO;

using static GM.Model.Resource;
using GM.View;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GM.Utils;

internal class ConfigUtils
{
	/// <summary>
	///     修改配置文件
	/// </summary>
	public static void ModifyConfig(Dictionary<string, string> configData, int logIndex)
	{
		var filePath = AppDomain.CurrentDomain.BaseDirectory + "/" + "config.json";
		try
		{
			using var reader = new JsonTextReader(File.OpenText(filePath));
			var jsonData = (JObject)JToken.ReadFrom(reader);
			// The read handle is closed before WriteAllText, because an open read handle on the
			// same file would make the write fail; using closes it when the read throws.
			reader.Close();
			// Keys already in the file are replaced and new keys are appended; each value is
			// stored as a JSON string, so a flag written as "true" becomes the string "true"
			// rather than a boolean.
			foreach (var entry in configData) jsonData[entry.Key] = entry.Value;

			var newJsonData = JsonConvert.SerializeObject(jsonData, Formatting.Indented);
			File.WriteAllText(filePath, newJsonData);
			LogView.SuccLog("成功", logIndex, true);
			Snack.Success("成功修改配置", 2);
		}
		catch (Exception e)
		{
			LogView.ErrorLog("失败", logIndex, true);
			LogView.ErrorLog("原因：" + e.Message, logIndex);
			Snack.Error("设置失败,详情见日志");
		}
	}

	/// <summary>
	/// Single-key variant of the dictionary overload; on success the log and the snackbar both name
	/// the key and its new value.
	/// </summary>
	public static void ModifyConfig(string key, string value, int logIndex)
	{
		var filePath = AppDomain.CurrentDomain.BaseDirectory + "/" + "config.json";
		try
		{
			using var reader = new JsonTextReader(File.OpenText(filePath));
			var jsonData = (JObject)JToken.ReadFrom(reader);
			reader.Close();
			jsonData[key] = value;
			var newJsonData = JsonConvert.SerializeObject(jsonData, Formatting.Indented);
			File.WriteAllText(filePath, newJsonData);
			LogView.SuccLog("设置" + key + "为:" + value, logIndex);
			Snack.Success("成功修改" + key + "为:" + value, 2);
		}
		catch (Exception e)
		{
			LogView.ErrorLog($"设置{key}为:{value}失败\n原因：{e.Message}", logIndex);
			Snack.Error("设置失败,详情见日志");
		}
	}

	/// <summary>
	///     加载配置
	/// </summary>
	public static void LoadConfig(Action callback)
	{
		var filePath = AppDomain.CurrentDomain.BaseDirectory + "/" + "config.json";
		// When the file is missing, a new log entry records this and the file is generated with
		// defaults before reading continues.
		if (!File.Exists(filePath))
		{
			var logIndex = LogView.AddLog();
			LogView.ErrorLog("未找到配置文件config.json", logIndex);
			GenerateConfigFile(logIndex);
			// The failure to create it is already logged; there is nothing to read.
			if (!File.Exists(filePath)) return;
		}

		// The reader is opened before the try so the finally can close it; an error while opening
		// it, and any exception inside other than the two caught below, propagates to the caller.
		var reader = new JsonTextReader(File.OpenText(filePath));
		try
		{
			// A root that is not a JSON object fails the cast with InvalidCastException, and
			// malformed text raises JsonReaderException; both are handled by the catch below.
			var jsonData = (JObject)JToken.ReadFrom(reader);
			// Each absent key falls back to its default; for example, a file holding only
			// {"UID":"10000002"} sets UID to that value and every other field to its default.
			Config.MUIP_HOST = jsonData["MUIP_HOST"]?.ToString() ?? "http://192.168.0.128:20011";
			Config.MUIP_TARGET_REGION = jsonData["MUIP_TARGET_REGION"]?.ToString() ?? "dev_gio";
			Config.UID = jsonData["UID"]?.ToString() ?? "10000001";
			Config.MYSQL_HOST = jsonData["MYSQL_HOST"]?.ToString() ?? "192.168.0.128";
			Config.MYSQL_PORT = jsonData["MYSQL_PORT"]?.ToString() ?? "3306";
			Config.MYSQL_USER = jsonData["MYSQL_USER"]?.ToString() ?? "root";
			Config.MYSQL_PASSWORD = jsonData["MYSQL_PASSWORD"]?.ToString() ?? "123456";
			Config.MYSQL_USER_DB_NAME = jsonData["MYSQL_USER_DB_NAME"]?.ToString() ?? "db_hk4e_user_gio";
			Config.AUTO_CHECK_UPDATE = jsonData["AUTO_CHECK_UPDATE"]?.ToString() ?? "true";
			Config.APP_TITLE = jsonData["APP_TITLE"]?.ToString() ?? "GM";
			Config.SSH_HOST = jsonData["SSH_HOST"]?.ToString() ?? "192.168.0.128";
			Config.SSH_PORT = jsonData["SSH_PORT"]?.ToString() ?? "22";
			Config.SSH_USER = jsonData["SSH_USER"]?.ToString() ?? "root";
			Config.SSH_PASSWORD = jsonData["SSH_PASSWORD"]?.ToString() ?? "123456";
			Config.SSH_GAME_PATH = jsonData["SSH_GAME_PATH"]?.ToString() ?? "/genshin/srv";
			Config.SSH_UNLOCK_BUTTON = jsonData["SSH_UNLOCK_BUTTON"]?.ToString() ?? "false";
			Config.EXE_PATH_GAME = jsonData["EXE_PATH_GAME"]?.ToString() ?? string.Empty;
			Config.EXE_PATH_MOD = jsonData["EXE_PATH_MOD"]?.ToString() ?? string.Empty;
			Config.EXE_PATH_PLUG = jsonData["EXE_PATH_PLUG"]?.ToString() ?? string.Empty;
			Config.EXE_PATH_OTHER = jsonData["EXE_PATH_OTHER"]?.ToString() ?? string.Empty;
			// Reached only after every field is assigned; on a parse error nothing has been
			// assigned yet, so the callback is skipped and Config keeps its earlier values.
			callback.Invoke();
		}
		catch (Exception e) when (e is JsonReaderException or InvalidCastException)
		{
			var logIndex = LogView.AddLog();
			LogView.ErrorLog("配置文件解析错误，请检查文件的数据格式是否正确，或删除原配置文件", logIndex);
		}
		finally
		{
			reader.Close();
		}
	}

	/// <summary>
	///     生成配置文件
	/// </summary>
	private static void GenerateConfigFile(int logIndex)
	{
		// Builds the same keys and defaults that LoadConfig falls back to, so a freshly generated
		// file loads without using any fallback.
		var path = AppDomain.CurrentDomain.BaseDirectory + "/" + "config.json";
		var newJsonData = JsonConvert.SerializeObject(new JObject
		{
			{ "MUIP_HOST", "http://192.168.0.128:20011" }, { "MUIP_TARGET_REGION", "dev_gio" },
			{ "UID", "10000001" }, { "MYSQL_HOST", "192.168.0.128" },
			{ "MYSQL_PORT", "3306" }, { "MYSQL_USER", "root" },
			{ "MYSQL_PASSWORD", "123456" }, { "MYSQL_USER_DB_NAME", "db_hk4e_user_gio" },
			{ "AUTO_CHECK_UPDATE", "true" }, { "APP_TITLE", "GM" },
			{ "SSH_HOST", "192.168.0.128" }, { "SSH_PORT", "22" },
			{ "SSH_USER", "root" }, { "SSH_PASSWORD", "123456" },
			{ "SSH_GAME_PATH", "/genshin/srv" }, { "SSH_UNLOCK_BUTTON", "false" },
			{ "EXE_PATH_GAME", "" },
			{ "EXE_PATH_MOD", "" }, { "EXE_PATH_PLUG", "" },
			{ "EXE_PATH_OTHER", "" }
		}, Formatting.Indented);
		// File.Create overwrites any existing file at the path; a failure is logged to the
		// caller's entry instead of thrown, and LoadConfig then checks again whether the file
		// exists.
		try
		{
			// 写入文件
			var fileWriter = new StreamWriter(File.Create(path));
			fileWriter.WriteLine(newJsonData);
			fileWriter.Close();
			LogView.SuccLog("已创建新的配置文件", logIndex);
		}
		catch (Exception e)
		{
			LogView.ErrorLog("创建新的配置文件失败" + "\n" + "原因：" + e.Message, logIndex);
		}
	}
}
