// Stand-in for the ENService web service, the business tier's front at a URL (not part of this project):
// a small program that listens on localhost at the port its command line names and answers the SOAP 1.1
// calls of the client's proxy (GetPublicKey, Open, DoCommands at /ENService/ENService.asmx) by handing
// them to the in-process stand-in, LanveTec.ENFramework.Server.ENSConnection. It hands out the public half
// of its RSA key pair and decrypts the passwords it receives with the private half; an error is answered
// with a SOAP fault whose detail holds the description (and the exception's type where it can be recreated).
//   mono ENServiceFront.exe PORT
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using LanveTec.ENFramework.Client.ENService;
using LanveTec.ENFramework.Server;

namespace LanveTec.ENFramework.ENServiceFront
{
	static class Program
	{
		const string ServiceNamespace = "http://LanveTec.ENFramework.ENService/";
		const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		static readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);

		static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: ENServiceFront PORT");
				return 2;
			}
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Start();
			Console.WriteLine("ENService at http://localhost:" + port + "/ENService/ENService.asmx");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Answer(context);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex);
				}
			}
		}

		static void Answer(HttpListenerContext context)
		{
			XmlDocument request = new XmlDocument();
			request.PreserveWhitespace = true;
			request.Load(context.Request.InputStream);
			XmlNamespaceManager names = new XmlNamespaceManager(request.NameTable);
			names.AddNamespace("soap", SoapNamespace);
			XmlElement call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", names);

			XmlDocument reply = new XmlDocument();
			XmlElement envelope = (XmlElement)reply.AppendChild(reply.CreateElement("soap", "Envelope", SoapNamespace));
			XmlElement body = (XmlElement)envelope.AppendChild(reply.CreateElement("soap", "Body", SoapNamespace));
			int status = 200;
			try
			{
				if (call == null || call.NamespaceURI != ServiceNamespace)
					throw new InvalidOperationException("not a call of " + ServiceNamespace);
				XmlElement response = (XmlElement)body.AppendChild(reply.CreateElement(call.LocalName + "Response", ServiceNamespace));
				XmlElement result = (XmlElement)response.AppendChild(reply.CreateElement(call.LocalName + "Result", ServiceNamespace));
				switch (call.LocalName)
				{
					case "GetPublicKey":
						result.InnerText = Convert.ToBase64String(rsa.ExportCspBlob(false));
						break;
					case "Open":
						string password = Encoding.Unicode.GetString(rsa.Decrypt(Convert.FromBase64String(Text(call, "encryptedPassword")), false));
						using (ENSConnection connection = new ENSConnection())
						{
							result.AppendChild(reply.ImportNode(connection.Open(Text(call, "configPath"), Text(call, "userName"), password,
								short.Parse(Text(call, "timeZoneBias")), LogModesOf(call), XmlConvert.ToBoolean(Text(call, "validateVersion"))), true));
						}
						break;
					case "DoCommands":
						XmlElement commands = (XmlElement)Parameter(call, "commands").SelectSingleNode("*");
						using (ENSConnection connection = new ENSConnection())
						{
							result.AppendChild(reply.ImportNode(connection.DoCommandList(Text(call, "sessionKey"), Text(call, "configPath"),
								short.Parse(Text(call, "timeZoneBias")), LogModesOf(call), commands), true));
						}
						break;
					default:
						throw new InvalidOperationException("ENService has no method " + call.LocalName);
				}
			}
			catch (Exception ex)
			{
				// A SOAP 1.1 fault: the detail holds the description and, where the client can recreate it, the type.
				status = 500;
				body.RemoveAll();
				XmlElement fault = (XmlElement)body.AppendChild(reply.CreateElement("soap", "Fault", SoapNamespace));
				fault.AppendChild(reply.CreateElement("faultcode")).InnerText = "soap:Server";
				fault.AppendChild(reply.CreateElement("faultstring")).InnerText = ex.Message;
				XmlElement detail = (XmlElement)fault.AppendChild(reply.CreateElement("detail"));
				if (ex.GetType().GetConstructor(new Type[] { typeof(string) }) != null)
					detail.SetAttribute("type", ex.GetType().FullName);
				detail.AppendChild(reply.CreateElement("description")).InnerText = ex.Message;
			}
			byte[] bytes = new UTF8Encoding(false).GetBytes(reply.OuterXml);
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		static XmlElement Parameter(XmlElement call, string name)
		{
			foreach (XmlNode node in call.ChildNodes)
			{
				if (node is XmlElement && node.LocalName == name)
					return (XmlElement)node;
			}
			return null;
		}

		/// <summary>The text of a parameter; null when it is left out or nil.</summary>
		static string Text(XmlElement call, string name)
		{
			XmlElement parameter = Parameter(call, name);
			if (parameter == null || parameter.GetAttribute("nil", "http://www.w3.org/2001/XMLSchema-instance") == "true")
				return null;
			return parameter.InnerText;
		}

		/// <summary>The logMode parameter: the names of the LogMode flags, separated by spaces.</summary>
		static LogModes LogModesOf(XmlElement call)
		{
			string text = Text(call, "logMode");
			if (string.IsNullOrEmpty(text))
				return LogModes.None;
			return (LogModes)(int)Enum.Parse(typeof(LogMode), text.Trim().Replace(' ', ','));
		}
	}
}
