// Stand-in for the game server's MUIP HTTP interface, for trying the GM program without a game
// server. It answers GET /api as the program's callers expect: 1116 (a command), 1005 (mail) and
// 1127 (an artifact) succeed when their parameters are there, 1101 counts the distinct uids seen so
// far as online players. It runs no command and checks no sign. Each request is printed on one line.
// Usage: dotnet run --project stubs/MuipServer [listening address, default http://127.0.0.1:20011/]
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;

var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:20011/";
if (!prefix.EndsWith('/')) prefix += "/";
var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine($"MUIP stand-in listening on {prefix}api");

var uids = new HashSet<string>();
var required = new Dictionary<string, string[]>
{
    ["1116"] = new[] { "uid", "msg" },
    ["1005"] = new[] { "uid", "title" },
    ["1127"] = new[] { "uid", "item_id" },
};

while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    if (request.HttpMethod != "GET" || request.Url!.AbsolutePath.TrimEnd('/') != "/api")
    {
        Console.WriteLine($"{request.HttpMethod} {request.RawUrl}: not found");
        context.Response.StatusCode = 404;
        context.Response.Close();
        continue;
    }

    var query = HttpUtility.ParseQueryString(request.Url.Query);
    Console.WriteLine(string.Join(" ", query.AllKeys.Select(key => $"{key}={query[key]}"))
        .Replace("\r", "\\r").Replace("\n", "\\n"));

    if (!string.IsNullOrEmpty(query["uid"])) uids.Add(query["uid"]!);
    object answer = new { retcode = -1, msg = "RET_FAIL" };
    if (new[] { "cmd", "region", "ticket", "sign" }.All(key => !string.IsNullOrEmpty(query[key])))
    {
        var cmd = query["cmd"]!;
        if (cmd == "1101")
        {
            answer = new { retcode = 0, msg = "succ", data = new { online_player_num_except_sub_account = uids.Count } };
        }
        else if (required.TryGetValue(cmd, out var keys) && keys.All(key => !string.IsNullOrEmpty(query[key])))
        {
            answer = new { retcode = 0, msg = "succ" };
        }
    }

    var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
    context.Response.ContentType = "application/json; charset=utf-8";
    context.Response.ContentLength64 = body.Length;
    await context.Response.OutputStream.WriteAsync(body);
    context.Response.Close();
}
