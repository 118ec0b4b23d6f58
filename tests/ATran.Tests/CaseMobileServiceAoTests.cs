/*
 * Drives ATran's generated SOAP client against a StandInService on a loopback port, with one
 * transaction file in a fresh temp folder. xUnit builds a new instance for each test, so each test
 * gets its own service and no earlier decisions; otherwise the rejection would leave transaction
 * 42 decided and approval would get code 1.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ATran.YourBank;
using CaseMobileService;
using Xunit;

namespace ATran.Tests
{
	/// <summary>
	/// ATran's CaseMobileServiceAo client, with requests filled as MainWindow fills them, against
	/// the stand-in of the bank's service on a free loopback port.
	/// </summary>
	public class CaseMobileServiceAoTests : IDisposable
	{
		// The CN of device.pfx, a self-signed test certificate.
		const string DEVICE_ID = "DEV01";
		const string TRANSACTION_ID = "42";
		static readonly byte[] preview = Encoding.UTF8.GetBytes("<html><body>Platba 1 250,00 Kč na účet 987654321/0300</body></html>");

		readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		readonly StandInService service;
		readonly CaseMobileServiceAo client = new CaseMobileServiceAo();

		public CaseMobileServiceAoTests()
		{
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(Path.Combine(folder, TRANSACTION_ID + ".html"), preview);

			// Binding port 0 lets the OS pick an unused port; the probe is stopped so the
			// HttpListener can bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/casems-ao/case-mobile-service-ao/v1";
			probe.Stop();

			// HttpListener prefixes must end in a slash, while the client takes the URL without
			// one.
			service = new StandInService(url + "/", folder);
			service.Start();
			client.Url = url;
		}

		public void Dispose()
		{
			service.Stop();
			Directory.Delete(folder, true);
		}

		GetTransactionResponse GetTransaction(string transactionId)
		{
			GetTransactionRequest request = new GetTransactionRequest();
			request.deviceId = DEVICE_ID;
			request.transactionId = transactionId;
			request.userName = "novak";
			return client.getTransaction(request);
		}

		UserActionRequest UserAction(int userAction)
		{
			UserActionRequest request = new UserActionRequest();
			request.deviceId = DEVICE_ID;
			request.deviceTime = DateTime.Now;
			request.userAction = userAction;
			request.transactionId = TRANSACTION_ID;
			request.userName = "novak";
			return request;
		}

		[Fact]
		public void GetTransactionGivesTheExactPreviewBytesOrANonzeroCode()
		{
			GetTransactionResponse response = GetTransaction(TRANSACTION_ID);
			Assert.Equal(0, response.result.code);
			// The service sends the file bytes as base64 and the client decodes them, so the bytes
			// must match exactly.
			Assert.Equal(preview, response.htmlPreview);

			// No 43.html exists, so the service answers code 1 with the id in its message.
			response = GetTransaction("43");
			Assert.NotEqual(0, response.result.code);
			Assert.Contains("43", response.result.message);
		}

		[Fact]
		public void RejectionGivesCodeZero()
		{
			// Action 1 rejects, and the service asks no signature for it.
			Assert.Equal(0, client.userAction(UserAction(1)).result.code);
		}

		[Fact]
		public void ApprovalSignedAsSignDataSignsGivesCodeZero()
		{
			// Signs the preview as received, with attached content, so the service finds the
			// content equal to 42.html and the signer's CN equal to DEVICE_ID.
			byte[] htmlRaw = GetTransaction(TRANSACTION_ID).htmlPreview;
			X509Certificate2 cert = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.pfx"), "");
			SignedCms signedCms = new SignedCms(new ContentInfo(htmlRaw));
			signedCms.ComputeSignature(new CmsSigner(cert), false);

			UserActionRequest request = UserAction(0);
			request.signature = signedCms.Encode();
			request.signatureType = 1;
			UserActionResponse response = client.userAction(request);
			// On a nonzero code the service's message tells which check failed.
			Assert.True(response.result.code == 0, response.result.message);
		}
	}
}
