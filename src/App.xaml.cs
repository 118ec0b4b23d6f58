/*
 * Reads transactionId and nickname from the command line and issuer and URL settings from app
 * config, and exits after a message box if any of them is missing. Only one process named ATran
 * serves requests: a later one sends its parameters as one line over a named pipe to the running
 * one and exits. The running one shows the main window, may find a card certificate, and starts a
 * worker thread. It then listens on the pipe and starts a new worker thread for each request it
 * receives. All state lives in static fields that each pipe request overwrites.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ATran
{
	public partial class App : Application
	{
		/// <summary>
		/// Filled by CheckCertificateOnCard. After a successful FindCertificate it belongs to the
		/// chosen certificate, because the search stops at the first match.
		/// </summary>
		public static PInvoke.CRYPT_KEY_PROV_INFO m_ProviderInfo;

		public static string m_LogDirectory = null;
		public static bool m_writeToLogFile = false;
		public static string m_transactionID = null;
		public static string m_nickname = null;
		public static string m_Cert_Issuer = null;
		public static X509Certificate2 m_Cert = null;
		public static CmsSigner m_cmsSigner = null;
		public static string m_deviceId = null;
		public static MainWindow m_mainWindow = null;
		public static string m_CASE_URL = null;
		/// <summary>
		/// Holds the whole input only when it contains "transactionId=".
		/// </summary>
		public static string m_InputArgs = "";
		/// <summary>
		/// Only a Cache_PIN setting of "false", in any case, turns this off.
		/// </summary>
		private static bool m_Cache_PIN = true;
		/// <summary>
		/// Only a Search_Cert_Startup setting of "true", in any case, turns this on.
		/// </summary>
		private static bool m_Search_Cert_Startup = false;

		const string CAPTION = "Autorizační požadavek";
		const string PIPE_NAME = "PipesOfATran";

		public static bool Cache_PIN
		{
			get { return m_Cache_PIN; }
			set { m_Cache_PIN = value; }
		}

		private void App_Startup(object sender, StartupEventArgs e)
		{
			// Each argument is parsed on its own, so a key found in a later argument overwrites
			// the same key from an earlier one.
			for (int i = 0; i < e.Args.Length; i++)
			{
				GetParams(e.Args[i]);
			}

			if (string.IsNullOrEmpty(m_transactionID))
			{
				MessageBox.Show("Nesprávné nebo chybějící vstupní parametry - transactionId.", CAPTION, MessageBoxButton.OK, MessageBoxImage.Hand);
				// Environment.Exit ends the process, so the return after it is never reached.
				Environment.Exit(0);
				return;
			}

			if (string.IsNullOrEmpty(m_nickname))
			{
				MessageBox.Show("Nesprávné nebo chybějící vstupní parametry - nickname.", CAPTION, MessageBoxButton.OK, MessageBoxImage.Hand);
				Environment.Exit(0);
				return;
			}

			string sMessage = "";
			if (!Config.GetConfigString("Cert_Issuer", ref m_Cert_Issuer, ref sMessage))
			{
				MessageBox.Show("Chyba konfigurace: " + sMessage, CAPTION, MessageBoxButton.OK, MessageBoxImage.Hand);
				Environment.Exit(0);
				return;
			}

			if (!Config.GetConfigString("CASE_URL", ref m_CASE_URL, ref sMessage))
			{
				MessageBox.Show("Chyba konfigurace: " + sMessage, CAPTION, MessageBoxButton.OK, MessageBoxImage.Hand);
				Environment.Exit(0);
				return;
			}

			Process currentProcess = Process.GetCurrentProcess();
			bool otherInstanceRunning = false;

			// Matching is by exact process name, and this process is excluded by its Id.
			foreach (Process process in Process.GetProcesses())
			{
				if (process.ProcessName == "ATran" && process.Id != currentProcess.Id)
				{
					otherInstanceRunning = true;
					break;
				}
			}

			if (otherInstanceRunning)
			{
				NamedPipeClientStream client = null;
				try
				{
					client = new NamedPipeClientStream(PIPE_NAME);
					// Waits up to 10 seconds. A timeout or a failed connection ends this instance
					// after the message box.
					client.Connect(10000);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Chyba komunikace s primární instancí: " + ex.Message, CAPTION, MessageBoxButton.OK, MessageBoxImage.Hand);
					try
					{
						if (client != null)
						{
							client.Flush();
							client.Close();
							client = null;
						}
					}
					catch { }
					Environment.Exit(0);
					return;
				}

				StreamWriter sw = new StreamWriter(client);
				// The format is what GetParams parses on the server side.
				// "transactionId=42&nickname=abc" gives transaction "42" and nickname "abc".
				sw.WriteLine("transactionId=" + m_transactionID + "&nickname=" + m_nickname);
				// Flushes the writer so the line reaches the pipe before the stream is closed.
				sw.Flush();

				if (client != null)
				{
					client.Flush();
					client.Close();
					client = null;
				}
				Environment.Exit(0);
				return;
			}

			string searchCertStartup = "";
			if (Config.GetConfigString("Search_Cert_Startup", ref searchCertStartup, ref sMessage))
			{
				if (searchCertStartup.ToLower() == "true") m_Search_Cert_Startup = true;
			}

			// Created before the certificate search because FindCertificate writes to this
			// window's log.
			m_mainWindow = new MainWindow();

			if (m_Search_Cert_Startup)
			{
				if (!FindCertificate())
				{
					Environment.Exit(0);
					return;
				}

				// The device id is the subject's CN value, for example "DEV01" from "CN=DEV01,
				// O=X".
				m_deviceId = GetCN(m_Cert.Subject);
				if (string.IsNullOrEmpty(m_deviceId))
				{
					MessageBox.Show("Nepodařilo se zjistit deviceId z CN certifikátu. Předmět: " + m_Cert.Subject, CAPTION, MessageBoxButton.OK, MessageBoxImage.Hand);
					Environment.Exit(0);
					return;
				}
			}

			// The result is ignored. When the setting is missing, m_LogDirectory is null or empty
			// and the else branch runs, and sMessage keeps this call's text for the catch below.
			Config.GetConfigString("Log_Directory", ref m_LogDirectory, ref sMessage);
			if (!string.IsNullOrEmpty(m_LogDirectory))
			{
				try
				{
					// Expanded before Logger.Current is first used, because Logger checks
					// m_LogDirectory and takes its path from it.
					m_LogDirectory = Environment.ExpandEnvironmentVariables(m_LogDirectory);
					m_writeToLogFile = true;
					Logger.Current.Initialize();
					Logger.Current.LogStart();
				}
				catch (Exception ex)
				{
					// If the log file fails, logging falls back to the window only.
					m_writeToLogFile = false;
					m_mainWindow.WriteToLogs(sMessage);
					m_mainWindow.WriteToLogs("Chyba při vytváření souboru " + Logger.LogPath + ": " + ex.Message);
				}
			}
			else
			{
				m_writeToLogFile = false;
				m_mainWindow.WriteToLogs("Logovací soubor není nastaven.");
			}

			string cachePin = "";
			if (Config.GetConfigString("Cache_PIN", ref cachePin, ref sMessage))
			{
				if (cachePin.ToLower() == "false") m_Cache_PIN = false;
			}

			m_mainWindow.WriteToLogs("Start aplikace ATran");
			Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			m_mainWindow.WriteToLogs("Verze programu ATran: " + version.ToString());
			m_mainWindow.WriteToLogs("Verze OS: " + Environment.OSVersion);
			m_mainWindow.WriteToLogs("Aplikace spuštěna jako primární instance");
			m_mainWindow.WriteToLogs("Hodnota vstupního parametru: " + m_InputArgs);
			m_mainWindow.WriteToLogs("Hodnota vstupního parametru transactionId: " + m_transactionID);
			m_mainWindow.WriteToLogs("Hodnota vstupního parametru nickname: " + m_nickname);
			m_mainWindow.WriteToLogs("Hodnota parametru CASE_URL: " + m_CASE_URL);
			m_mainWindow.WriteToLogs("Hodnota parametru Log_Directory: " + m_LogDirectory);
			m_mainWindow.WriteToLogs("Hodnota parametru Cache_PIN: " + m_Cache_PIN.ToString());
			m_mainWindow.WriteToLogs("Hodnota parametru Search_Cert_Startup: " + m_Search_Cert_Startup.ToString());

			if (m_Search_Cert_Startup)
			{
				m_mainWindow.WriteToLogs("Nalezen certifikát " + m_Cert.Subject + " SN: " + m_Cert.SerialNumber);
				m_mainWindow.WriteToLogs("Zjištěno deviceId: " + m_deviceId);
			}

			m_mainWindow.Visibility = Visibility.Visible;
			m_mainWindow.Show();

			// The first request is handled on its own thread, using the parameters and certificate
			// already stored in the static fields.
			Thread workThread = new Thread(new ThreadStart(m_mainWindow.DoWorkThreadGetHTML));
			workThread.Start();

			// Returns at once; the pipe loop runs on a task.
			StartServer();
			Thread.Sleep(1000);
		}

		/// <summary>
		/// Searches the current user's personal store for certificates from m_Cert_Issuer. It picks
		/// the first one that has a private key and whose key container opens silently. m_Cert is
		/// reset first, so a failed search leaves it null and returns false after a message box.
		/// </summary>
		public static bool FindCertificate()
		{
			m_Cert = null;

			X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);
			// validOnly is true, so only certificates that pass chain validation are returned.
			X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByIssuerDistinguishedName, m_Cert_Issuer, true);
			store.Close();

			if (certificates == null || certificates.Count == 0)
			{
				MessageBox.Show("Nebyl nalezen žádný certifikát s vystavitelem " + m_Cert_Issuer, CAPTION, MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			for (int i = 0; i < certificates.Count; i++)
			{
				if (certificates[i].HasPrivateKey)
				{
					if (CheckCertificateOnCard(certificates[i]))
					{
						m_Cert = certificates[i];
						break;
					}
					m_mainWindow.WriteToLogs("Certifikát " + certificates[i].SerialNumber + " není na kartě");
				}
				else
					m_mainWindow.WriteToLogs("Certifikát " + certificates[i].SerialNumber + " nemá dostupný privátní klíč");
			}

			if (m_Cert == null)
			{
				MessageBox.Show("Na kartě nebyl nalezen platný certifikát s dostupným soukromým klíčem", CAPTION, MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}

			return true;
		}

		public static bool CheckCertificateOnCard(X509Certificate2 cert)
		{
			int size = 0;
			// The first call passes no buffer, which only asks for the size of the key provider
			// property. A certificate without that property makes this method throw, and the
			// exception passes out of FindCertificate.
			if (!PInvoke.CertGetCertificateContextProperty(cert.Handle, (int)PInvoke.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref size))
			{
				throw Marshal.GetExceptionForHR(Marshal.GetLastWin32Error());
			}

			IntPtr buffer = Marshal.AllocHGlobal(size);
			if (!PInvoke.CertGetCertificateContextProperty(cert.Handle, (int)PInvoke.CERT_KEY_PROV_INFO_PROP_ID, buffer, ref size))
			{
				Marshal.FreeHGlobal(buffer);
				buffer = IntPtr.Zero;
				throw Marshal.GetExceptionForHR(Marshal.GetLastWin32Error());
			}

			// The structure is read out of the buffer before the buffer is freed.
			m_ProviderInfo = (PInvoke.CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(buffer, typeof(PInvoke.CRYPT_KEY_PROV_INFO));
			Marshal.FreeHGlobal(buffer);
			buffer = IntPtr.Zero;

			IntPtr hProvider = IntPtr.Zero;
			// CRYPT_SILENT opens the key container without any prompt. Failure returns false and
			// the certificate is skipped.
			if (!PInvoke.CryptAcquireContext(ref hProvider, m_ProviderInfo.pwszContainerName, m_ProviderInfo.pwszProvName, m_ProviderInfo.dwProvType, (int)PInvoke.CRYPT_SILENT))
			{
				return false;
			}

			// The context is only a test and is released right away.
			if (hProvider != IntPtr.Zero) PInvoke.CryptReleaseContext(hProvider, 0);
			return true;
		}

		/// <summary>
		/// One pipe server and one reader are reused for every client. For each client the loop
		/// waits, reads a single line, disconnects, and then handles the message, so the next
		/// client can connect once the loop comes round again.
		/// </summary>
		private static void StartServer()
		{
			Task.Factory.StartNew(() =>
			{
				NamedPipeServerStream server = new NamedPipeServerStream(PIPE_NAME);
				m_mainWindow.WriteToLogs("Server vytvořen");
				StreamReader reader = new StreamReader(server);
				m_mainWindow.WriteToLogs("StreamReader vytvořen");

				while (true)
				{
					m_mainWindow.WriteToLogs("Čekání na připojení klienta...");
					server.WaitForConnection();
					m_mainWindow.WriteToLogs("Klient připojen, čtení dat");
					string message = reader.ReadLine();
					m_mainWindow.WriteToLogs("Ukončení aktuálního připojení...");
					server.Disconnect();
					m_mainWindow.WriteToLogs("Aktuální připojení ukončeno");

					if (!string.IsNullOrEmpty(message))
					{
						m_mainWindow.WriteToLogs("Zpráva od sekundární instance: " + message);
						GetParams(message);
						// Cleared so that the new request does not reuse objects left from the
						// previous one.
						m_mainWindow.m_wsYourbank = null;
						m_cmsSigner = null;

						if (m_Search_Cert_Startup)
						{
							m_mainWindow.WriteToLogs("Hledání certifikátu...");
							if (!FindCertificate())
							{
								m_mainWindow.WriteToLogs("Vhodný certifikát nebyl nalezen.");
								// Only this request is dropped; the loop waits for the next
								// secondary instance.
								continue;
							}
						}

						// Without Search_Cert_Startup m_Cert is still null here when an earlier
						// search failed, and the loop must go on.
						if (m_Cert != null)
							m_mainWindow.WriteToLogs("Vyhledání certifikátu, nalezen: " + m_Cert.Subject + " SN: " + m_Cert.SerialNumber);
						Thread workThread = new Thread(new ThreadStart(m_mainWindow.DoWorkThreadGetHTML));
						workThread.Start();
					}
					else
						m_mainWindow.WriteToLogs("Přijata prázdná zpráva od sekundární instance");
				}
			});
		}

		/// <summary>
		/// Takes the text after the first "CN" and strips "CN=" and "CN =" from it, then cuts at
		/// the first comma. "CN=DEV01, O=X" gives "DEV01". With no "CN", or on an exception such as
		/// a null subject, it returns the whole input.
		/// </summary>
		public static string GetCN(string p_Subject)
		{
			try
			{
				int cnIndex = p_Subject.IndexOf("CN");
				if (cnIndex == -1) return p_Subject;

				string cn = p_Subject.Substring(cnIndex);
				cn = cn.Replace("CN=", "");
				cn = cn.Replace("CN =", "");

				int commaIndex = cn.IndexOf(",");
				if (commaIndex == -1) return cn;

				cn = cn.Substring(0, commaIndex);
				return cn;
			}
			catch
			{
				return p_Subject;
			}
		}

		/// <summary>
		/// Changes a field only when its key is present in the input, so a missing key keeps the
		/// previous value. Each value runs from its key up to the next "&amp;" or to the end.
		/// Slashes are removed from the nickname, so "nickname=a/b&amp;x=1" gives "ab".
		/// </summary>
		public static void GetParams(string sInput)
		{
			int index;
			string part;

			if (sInput.Contains("transactionId="))
			{
				m_InputArgs = sInput;
				index = sInput.IndexOf("transactionId");
				part = sInput.Substring(index);

				if (part.Contains("&"))
					m_transactionID = part.Split('&')[0].Replace("transactionId=", "");
				else
					m_transactionID = part.Replace("transactionId=", "");
			}

			if (sInput.Contains("nickname="))
			{
				index = sInput.IndexOf("nickname");
				part = sInput.Substring(index);

				if (part.Contains("&"))
					m_nickname = part.Split('&')[0].Replace("nickname=", "");
				else
					m_nickname = part.Replace("nickname=", "");

				if (!string.IsNullOrEmpty(m_nickname))
					m_nickname = m_nickname.Replace("/", "");
			}
		}
	}
}
