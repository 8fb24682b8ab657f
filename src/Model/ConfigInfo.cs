/*
 * Holds the application settings as public string fields, including ports and true/false flags,
 * which callers must parse themselves; all start empty except APP_TITLE, which starts as "GM".
 */
namespace GM.Model;

public class ConfigInfo
{
	public string MUIP_HOST = "";
	public string MUIP_TARGET_REGION = "";
	public string UID = "";
	public string MYSQL_HOST = "";
	public string MYSQL_PORT = "";
	public string MYSQL_USER = "";
	public string MYSQL_PASSWORD = "";
	public string MYSQL_USER_DB_NAME = "";
	public string AUTO_CHECK_UPDATE = "";
	public string APP_TITLE = "GM";
	public string SSH_HOST = "";
	public string SSH_PORT = "";
	public string SSH_USER = "";
	public string SSH_PASSWORD = "";
	public string SSH_GAME_PATH = "";
	public string SSH_UNLOCK_BUTTON = "";
	public string EXE_PATH_GAME = "";
	public string EXE_PATH_MOD = "";
	public string EXE_PATH_PLUG = "";
	public string EXE_PATH_OTHER = "";
}
