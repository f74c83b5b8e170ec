/*
 * Runs the program's own Main once as a live server and checks its Calc methods over real HTTP.
 * Each test builds the methodCall XML by hand and compares either the returned value or the fault
 * text. The helper retries while the server thread is not yet listening.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

// Starts ServiceXs through its own Main on a free port, then calls it as an XML-RPC client over HTTP.
public class ServiceXsTests {

	static readonly int port = Start("/");
	static readonly HttpClient client = new HttpClient();

	/// <summary>
	/// Binding port 0 makes the OS pick an unused loopback port, which is released at once so the
	/// program can bind it. The end argument lets a test give the URL with or without the trailing
	/// slash.
	/// </summary>
	static int Start(string end) {
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		string[] args = { "http://localhost:"+port+end, "Calc" };
		// Main is invoked with args wrapped as its single string[] parameter. The thread is a
		// background one because the served loop never returns and must not keep the test process
		// alive.
		new Thread(() => typeof(Bib).Assembly.EntryPoint.Invoke(null, new object[] { args })) { IsBackground = true }.Start();
		return port;
	}

	// the answer's value, or "fault: " and its faultString
	static string Call(string method, params string[] args) {
		return CallAt(port, method, args);
	}

	static string CallAt(int at, string method, params string[] args) {
		string body = "<?xml version=\"1.0\"?><methodCall><methodName>Calc."+method+"</methodName><params>";
		foreach (string arg in args) body += "<param><value>"+arg+"</value></param>";
		body += "</params></methodCall>";
		string text = null;
		// A connection failure is caught only while i is below 50. With 100 ms pauses, the failure
		// at i equal to 50 escapes after about five seconds of waiting.
		for (int i = 0; text == null; i++) {
			try {
				text = client.PostAsync("http://localhost:"+at+"/", new StringContent(body, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result;
			}
			catch (AggregateException) when (i < 50) {
				Thread.Sleep(100);	// the server is still starting
			}
		}
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(text);
		// A fault is recognised by its faultString member anywhere in the answer. InnerText drops
		// the inner <string> tag.
		XmlNode fault = doc.SelectSingleNode("//fault//member[name='faultString']/value");
		if (fault != null) return "fault: "+fault.InnerText;
		// InnerText of the value turns an answer like <i4>10</i4> into the bare text 10.
		return doc.SelectSingleNode("/methodResponse/params/param/value").InnerText;
	}

	[Fact]
	public void PingNamesServiceHostAndPort() {
		// The pattern requires a host word, then a parenthesised host and this class's port, then
		// more text.
		Assert.Matches(@"^C# XML-RPC Calc: \S+ \(\S+:"+port+@"\) \S", Call("ping"));
	}

	[Fact]
	public void StartsFromUrlWithoutTrailingSlash() {
		// A second, separate server is started on its own free port, this time from a URL with no
		// trailing slash.
		int other = Start("");
		Assert.Contains(":"+other+") ", CallAt(other, "ping"));
	}

	[Fact]
	public void IntegerMethodsAndDivisionByZero() {
		Assert.Equal("10", Call("add", "<int>7</int>", "<int>3</int>"));
		Assert.Equal("4", Call("subtract", "<i4>7</i4>", "<i4>3</i4>"));
		Assert.Equal("21", Call("multiply", "<int>7</int>", "<int>3</int>"));
		Assert.Equal("2", Call("divide", "<int>7</int>", "<int>3</int>"));
		Assert.Equal("1", Call("mod", "<int>7</int>", "<int>3</int>"));
		Assert.Equal("1024", Call("intPow", "<int>2</int>", "<int>10</int>"));
		// 65536 squared is 2^32, which is above the int range, so this call must fault instead of
		// wrapping.
		Assert.StartsWith("fault: intPow: depasire", Call("intPow", "<int>65536</int>", "<int>2</int>"));
		Assert.StartsWith("fault: divide: Impartire la zero", Call("divide", "<int>1</int>", "<int>0</int>"));
		Assert.StartsWith("fault: mod: Impartire la zero", Call("mod", "<int>1</int>", "<int>0</int>"));
	}

	[Theory]
	[InlineData("1+2*3", "0=\"2\"*\"3\"\n0=\"1\"+0\n0\n#1|#2|#3|*+\n1+2*3")]
	[InlineData(" -(1+2)*(3 + 4)", "0=\"1\"+\"2\"\n1=\"3\"+\"4\"\n0=0*1\n0=\"0\"-0\n0\n#0|#1|#2|+#3|#4|+*-\n-(1+2)*(3 + 4)")]
	public void ToFppGivesStepsAndPostfix(string infix, string expected) {
		// The expected text lists the numbered steps, the final register, the postfix form with
		// #-numbered operands, and the input without its leading space. A unary minus appears as
		// "0" minus the operand.
		Assert.Equal(expected, Call("toFpp", "<string>"+infix+"</string>"));
	}

	[Theory]
	[InlineData("1+a", "caracter interzis!")]
	[InlineData("(1+2", "paranteze incorecte!")]
	[InlineData("1+", "operatori fara operanzi")]
	[InlineData("(1)(2)", "prea multi operanzi")]
	public void ToFppErrors(string infix, string error) {
		// Here the infix is sent as bare text with no <string> tag. The error line is expected
		// last, followed by a newline.
		Assert.EndsWith("ERROR "+error+"\n", Call("toFpp", infix));
	}
}
