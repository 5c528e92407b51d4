// 服务器替身（stand-in）：代替程序访问的升级、登录、版本、Key 和配置服务器，只用于本机试运行，不是真正的服务器。
// Key（授权）服务器的替身总是拒绝。用法：dotnet run --project stubs -- [端口，默认 80]
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

string www = Path.Combine(AppContext.BaseDirectory, "www");
HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://+:" + (args.Length > 0 ? args[0] : "80") + "/");
listener.Start();
while (true)
{
    HttpListenerContext ctx = listener.GetContext();
    string path = Regex.Replace(ctx.Request.RawUrl!.Split('?')[0], "/+", "/");
    var query = ctx.Request.QueryString;
    object? data = null;
    switch (path.ToLowerInvariant())
    {
        case "/appvendor/manager/login":
            data = string.IsNullOrEmpty(query["username"]) || string.IsNullOrEmpty(query["pwd"]) ? "" : query["username"];
            break;
        case "/appvendor/manager/getversions":
            data = Directory.GetFiles(Path.Combine(www, "packages"), "*.zip").Order().Select(f => new
            {
                version = Path.GetFileNameWithoutExtension(f),
                versionPath = "http://" + ctx.Request.UserHostName + "/packages/" + Path.GetFileName(f),
                describe = "版本包大小: " + new FileInfo(f).Length + " 字节"
            }).ToArray();
            break;
        case "/keyservice/manager/existkey":
        case "/keyservice/manager/getkeys":
            data = "";
            break;
    }
    string file = Path.Combine(www, Uri.UnescapeDataString(path).TrimStart('/'));
    byte[] body;
    if (data != null)
        body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { data }));
    else if (File.Exists(file))
        body = File.ReadAllBytes(file);
    else
    {
        ctx.Response.StatusCode = 404;
        body = [];
    }
    ctx.Response.ContentLength64 = body.Length;
    ctx.Response.OutputStream.Write(body);
    ctx.Response.Close();
}
