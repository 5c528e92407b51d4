/*
 * Unit tests for DataManager: a real loopback HTTP round trip through SendRequest, size formatting
 * checked against fixed examples, and FormatDisk returning false for input that is not a drive.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SELLAVIO.Tests
{
    public class DataManagerTests
    {
        [Fact]
        public void SendRequest_ReadsUtf8JsonBody()
        {
            // Binding a TcpListener to port 0 lets the system pick a free port, which is released
            // and then given to the HttpListener.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Thread server = new Thread(() =>
            {
                // The server thread answers exactly one request and echoes the username, so the
                // assertion checks both the query string and the UTF-8 decoding of the Chinese
                // text.
                HttpListenerContext ctx = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes("{\"data\":\"用户" + ctx.Request.QueryString["username"] + "\"}");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
            server.Start();

            string result = DataManager.SendRequest(Encoding.UTF8, "Http://127.0.0.1:" + port + "/appvendor/Manager/Login?username=li&pwd=1");

            server.Join();
            listener.Stop();
            Assert.Equal("{\"data\":\"用户li\"}", result);
        }

        [Theory]
        [InlineData("512", "512.00 字节")]
        [InlineData("1536", "1.53 K")]
        [InlineData("16008609792", "16.00 G")]
        [InlineData("2000398934016", "2.00 T")]
        public void GetSizeUseUnit_PicksUnitByDigitGroups(string size, string expected)
        {
            // The culture is fixed so that the decimal separator in expected strings like 1.53 K
            // does not depend on the machine.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            Assert.Equal(expected, DataManager.GetSizeUseUnit(size));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("E: & del x")]
        public void FormatDisk_RefusesWhatIsNotADrive(string name)
        {
            Assert.False(new DataManager().FormatDisk(name));
        }
    }
}
