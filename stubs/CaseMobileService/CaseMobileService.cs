// Stand-in for the bank's SOAP service CaseMobileServiceAo (getTransaction, userAction), so that
// ATran can be tried and tested without the bank. It is not the bank's service: its pending
// transactions are the files <transactionId>.html of one folder, and its decisions live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace CaseMobileService
{
	public class StandInService
	{
		public const string DEFAULT_PREFIX = "http://localhost:8080/casems-ao/case-mobile-service-ao/v1/";
		static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
		// The namespace of ATran's generated client, src/YourBank/Reference.cs.
		static readonly XNamespace ns = "http://mobile-service.example/casems-ao/case-mobile-service-ao/v1";

		readonly HttpListener listener = new HttpListener();
		readonly Dictionary<string, byte[]> previews = new Dictionary<string, byte[]>();
		/// <summary>
		/// Decided transactions with "schválena" or "zamítnuta"; getTransaction no longer serves them.
		/// </summary>
		readonly Dictionary<string, string> decisions = new Dictionary<string, string>();

		public StandInService(string prefix, string folder)
		{
			listener.Prefixes.Add(prefix);
			foreach (string file in Directory.GetFiles(folder, "*.html"))
				previews[Path.GetFileNameWithoutExtension(file)] = File.ReadAllBytes(file);
		}

		public void Start()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		/// <summary>
		/// Answers one request at a time until Stop closes the listener.
		/// </summary>
		void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }

				XElement answer;
				try
				{
					string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
					Console.WriteLine("<< " + request);
					answer = Answer(XDocument.Parse(request).Root.Element(soap + "Body").Elements().First());
					context.Response.StatusCode = 200;
				}
				catch (Exception ex)
				{
					answer = new XElement(soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", ex.Message));
					context.Response.StatusCode = 500;
				}

				string text = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", answer)).ToString(SaveOptions.DisableFormatting);
				Console.WriteLine(">> " + text);
				byte[] body = Encoding.UTF8.GetBytes(text);
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		/// <summary>
		/// The response to a getTransactionRequest or userActionRequest body element.
		/// </summary>
		XElement Answer(XElement request)
		{
			string name = request.Name.LocalName;
			string id = (string)request.Element(ns + "transactionId") ?? "";
			if (!previews.ContainsKey(id))
				return Response(name, 1, "Transakce " + id + " neexistuje");
			if (decisions.ContainsKey(id))
				return Response(name, 1, "Transakce " + id + " již byla " + decisions[id]);

			if (name == "getTransactionRequest")
			{
				XElement response = Response(name, 0, "OK");
				response.Add(new XElement(ns + "htmlPreview", Convert.ToBase64String(previews[id])));
				return response;
			}

			int action = (int)request.Element(ns + "userAction");
			if (action == 1)
			{
				decisions[id] = "zamítnuta";
				return Response(name, 0, "Transakce " + id + " zamítnuta");
			}
			if (action != 0 || (int?)request.Element(ns + "signatureType") != 1)
				return Response(name, 3, "Nepodporovaná akce " + action + " nebo typ podpisu");

			string failure = CheckApproval(request, previews[id]);
			if (failure != null)
				return Response(name, 2, failure);
			decisions[id] = "schválena";
			return Response(name, 0, "Transakce " + id + " schválena");
		}

		static XElement Response(string requestName, int code, string message)
		{
			return new XElement(ns + requestName.Replace("Request", "Response"),
				new XElement(ns + "result", new XElement(ns + "code", code), new XElement(ns + "message", message)));
		}

		/// <summary>
		/// Returns null when the signature is CMS SignedData whose own signature holds, whose
		/// attached content is the preview and whose signer's CN is the deviceId, else which check
		/// failed. The signer's chain is not checked: there is no trust store here.
		/// </summary>
		static string CheckApproval(XElement request, byte[] preview)
		{
			SignedCms cms = new SignedCms();
			try
			{
				cms.Decode(Convert.FromBase64String((string)request.Element(ns + "signature")));
			}
			catch (Exception ex)
			{
				return "Podpis není CMS SignedData: " + ex.Message;
			}

			try
			{
				cms.CheckSignature(true);
			}
			catch (Exception ex)
			{
				return "Podpis je neplatný: " + ex.Message;
			}

			if (!cms.ContentInfo.Content.SequenceEqual(preview))
				return "Podepsaná data se liší od náhledu transakce";

			string cn = cms.SignerInfos[0].Certificate.GetNameInfo(X509NameType.SimpleName, false);
			string deviceId = (string)request.Element(ns + "deviceId");
			if (cn != deviceId)
				return "CN podpisového certifikátu " + cn + " neodpovídá deviceId " + deviceId;
			return null;
		}
	}

	class Program
	{
		/// <summary>
		/// CaseMobileService.exe [prefix [folder]]; the folder defaults to the sample transactions.
		/// </summary>
		static void Main(string[] args)
		{
			string prefix = args.Length > 0 ? args[0] : StandInService.DEFAULT_PREFIX;
			string folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "transactions");
			new StandInService(prefix, folder).Start();
			Console.WriteLine("CaseMobileServiceAo (stand-in) naslouchá na " + prefix + ", transakce ze složky " + folder);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
