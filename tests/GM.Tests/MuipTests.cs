/*
 * Checks that MUIPManager.GET sends a GET to /api on the configured host, with the caller's
 * parameters first and then cmd, region, ticket and sign, and returns the response body unchanged.
 * Each test starts its own HttpListener on a free loopback port and writes that address into the
 * static Resource.Config, so the tests share and overwrite one config.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using GM.Model;
using Xunit;

namespace GM.Tests;

public class MuipTests
{
    /// <summary>
    /// AssertSigned recomputes the sign with this key, so the tests pass only when GET signs with
    /// the same key.
    /// </summary>
    private const string SignKey = "MUIP_SIGN_KEY_PLACEHOLDER";

    /// <summary>
    /// Points the config at a peer on a free loopback port, sends one request through
    /// MUIPManager.GET, and returns what the peer received and what GET returned.
    /// </summary>
    private static async Task<(string Query, string Response)> SendAsync(int cmd, Dictionary<string, string> param, string body)
    {
        // Binding to port 0 lets the OS pick an unused port; the probe is stopped at once so the
        // HttpListener can claim that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var peer = new HttpListener();
        peer.Prefixes.Add($"http://127.0.0.1:{port}/");
        peer.Start();
        Resource.Config.MUIP_HOST = $"http://127.0.0.1:{port}";
        Resource.Config.MUIP_TARGET_REGION = "dev_test";

        // The task is kept, not awaited here, because GET can only finish after the peer below has
        // answered.
        var sending = MUIPManager.GET(cmd, param);
        // The ten-second limit makes a request that never arrives fail the test instead of hanging
        // it.
        var context = await peer.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("/api", context.Request.Url!.AbsolutePath);
        var bytes = Encoding.UTF8.GetBytes(body);
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
        // The text after the first '?' is still percent-encoded, which is the exact text the sign
        // covers.
        return (context.Request.RawUrl!.Split('?', 2)[1], await sending.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    /// <summary>
    /// The sign is the lower-case SHA-256 hex of the query text before it, followed by the key.
    /// </summary>
    private static void AssertSigned(string query)
    {
        // For "cmd=1101&region=dev_test&ticket=T&sign=H", the hashed text is
        // "cmd=1101&region=dev_test&ticket=T" followed by the key, with neither the '&' nor
        // anything after it.
        int signAt = query.IndexOf("&sign=", StringComparison.Ordinal);
        string expected = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(query[..signAt] + SignKey)));
        Assert.Equal(expected.ToLowerInvariant(), query[(signAt + "&sign=".Length)..]);
    }

    [Fact]
    public async Task Get_SendsASignedCommandAndReturnsTheBody()
    {
        var param = new Dictionary<string, string> { { "uid", "10000001" }, { "msg", "item add 201 5" } };
        var (query, response) = await SendAsync(1116, param, "{\"retcode\":0,\"msg\":\"succ\"}\n");

        Assert.Equal("{\"retcode\":0,\"msg\":\"succ\"}\n", response);
        var fields = System.Web.HttpUtility.ParseQueryString(query);
        // AllKeys keeps the order in which the keys appear in the query, so this also checks that
        // the caller's parameters come before the four fixed fields.
        Assert.Equal(new[] { "uid", "msg", "cmd", "region", "ticket", "sign" }, fields.AllKeys);
        Assert.Equal("10000001", fields["uid"]);
        Assert.Equal("item add 201 5", fields["msg"]);
        Assert.Equal("1116", fields["cmd"]);
        Assert.Equal("dev_test", fields["region"]);
        Assert.False(string.IsNullOrEmpty(fields["ticket"]));
        AssertSigned(query);
    }

    [Fact]
    public async Task Get_WithNoParameters_SendsOnlyTheCommandFields()
    {
        // A null dictionary must still give a request that carries only the four fixed fields.
        var (query, _) = await SendAsync(1101, null!, "{}");

        var fields = System.Web.HttpUtility.ParseQueryString(query);
        Assert.Equal(new[] { "cmd", "region", "ticket", "sign" }, fields.AllKeys);
        Assert.Equal("1101", fields["cmd"]);
        AssertSigned(query);
    }
}
