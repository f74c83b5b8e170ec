// Stand-in for the Nwc.XmlRpc library, which no registry serves: only the members that ServiceXs calls.
// Start serves XML-RPC over HTTP on the port: methodName "Name.method" calls the public method of the object added as Name.
using System;
using System.Collections;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;

namespace Nwc.XmlRpc {

	public class XmlRpcServer {

		int port;
		Hashtable handlers = new Hashtable();

		public XmlRpcServer(int port) {
			this.port = port;
		}

		public void Add(string name, object handler) {
			handlers[name] = handler;
		}

		public void Start() {
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://+:"+port+"/");
			listener.Start();
			while (true) {
				HttpListenerContext context = listener.GetContext();
				string answer;
				try {
					answer = "<params><param><value>"+Value(Call(context.Request))+"</value></param></params>";
				}
				catch (Exception e) {
					if (e is TargetInvocationException) e = e.InnerException;
					answer = "<fault><value><struct><member><name>faultCode</name><value><int>1</int></value></member>"
						+"<member><name>faultString</name><value><string>"+SecurityElement.Escape(e.Message)+"</string></value></member></struct></value></fault>";
				}
				context.Response.ContentType = "text/xml";
				context.Response.Close(Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><methodResponse>"+answer+"</methodResponse>"), true);
			}
		}

		object Call(HttpListenerRequest request) {
			XmlDocument doc = new XmlDocument();
			doc.Load(request.InputStream);
			string name = doc.SelectSingleNode("/methodCall/methodName").InnerText.Trim();
			int dot = name.LastIndexOf('.');
			object handler = handlers[name.Substring(0, dot)];
			MethodInfo method = handler.GetType().GetMethod(name.Substring(dot+1));
			ParameterInfo[] parameters = method.GetParameters();
			XmlNodeList values = doc.SelectNodes("/methodCall/params/param/value");
			object[] args = new object[values.Count];
			for (int i = 0; i < args.Length; i++)	// <int>, <i4>, <string> or bare text
				args[i] = Convert.ChangeType((values[i].SelectSingleNode("*") ?? values[i]).InnerText, parameters[i].ParameterType);
			return method.Invoke(handler, args);
		}

		/// <summary>
		/// Only an int result is sent as &lt;i4&gt; here, and every other result is sent as an
		/// escaped string, while the library also writes types such as double and boolean as their
		/// own XML-RPC types.
		/// </summary>
		static string Value(object result) {
			if (result is int) return "<i4>"+result+"</i4>";
			return "<string>"+SecurityElement.Escape(result.ToString())+"</string>";
		}
	}
}
