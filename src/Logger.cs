using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.Configuration;

namespace ATran
{
	/*  TOTO POUŽITÍ JE POVINNÉ:
	 
		Logger.Current.Initialize();
		Logger.Current.LogStart();
		...
		catch (Exception ex)
		{
			Logger.Current.LogException(ex);
		}
		finally
		{
			Logger.Current.Close();
		}

	*  Provádí se ustavičné vyčišťování souboru. Vždy po dobu zpoždění daného objektem timer 
	   (každých 15 minut) se porovnává jeho délka s nastavenou délkou (defaultně 4MB).
	   Je-li stanovená délka překročena, pak se existující log soubory překopírují na předchozí 
	   (znovu se opakuje stejný postup pro nadřízený soubor) pouze do stanoveného počtu (defaultně 4).
	   Poté se zakládá nový log soubor.



	==========================================================================================================================
	  XML config

	<?xml version="1.0"?>
	<configuration>
		<appSettings>

			<!-- ADRESAR LOGOV NASTAVTE PODLE NAZVU ADRESARA, V KTOROM BUDU ULOZENE LOGY -->
			<add key="Log_Directory" value="C:/Logs/ATran" />

			<!-- POCET LOG SOUBOROV DEFAULTNE 4, ALE NENI POVINNE -->
			<add key="Log_File_Count" value="4" />

			<!-- VELKOST LOG SUBORU V BAJTOCH DEFAULTNE JE 4194304 A NENI POVINNE -->
			<add key="Log_File_Max_Length" value="4194304" />

		</appSettings>
	</configuration>

	===========================================================================================================================
	*/

	public class Logger
	{

		/// <summary>
		/// Every level except None includes Base, so a Base check passes for any active level.
		/// Advanced includes All, which includes Exceptions and Methods.
		/// </summary>
		[Flags]
		public enum LogLevel
		{
			None = 0,                               // No logging at all.
			Base = 0x0001,                          // Write Start of logging
			Exceptions = 0x0010 + Base,             // Write entire exception's codeline
			Methods = 0x0100 + Base,                // Write to log method code line
			All = Exceptions | Methods,             // Write to log System codesystem and exceptions
			Advanced = 0x1000 + All
		}

		public StreamWriter writer;

		TimerCallback timerFileLengthCheckCallback;
		Timer timerFileLengthCheck;

		long logMaxLength; // bajtov
		LogLevel logLevel;
		int logFileCount;
		string dateFormat;

		const long DEFAULT_MAX_LENGTH = 4194304;
		const int DEFAULT_LOG_FILE_COUNT = 4;
		const string DEFAULT_DATE_FORMAT = "dd.MM.yy HHmmss";

		/// <summary>
		/// One shared instance is used through Current. All writes lock on it.
		/// </summary>
		private static Logger logger = new Logger(logPath);

		private static string logPath = App.m_LogDirectory;
		public static Logger Current
		{
			get
			{
				return logger;
			}
		}

		/// <summary>
		/// separator after timestamp
		/// </summary>
		string indent = " ";

		/// <summary>
		/// enter separator before stamp
		/// </summary>
		string enterSeparator = Environment.NewLine;

		/// <summary>
		/// Middle separator between items in one log line
		/// </summary>
		string separator = " ";

		/// <summary>
		/// Longer separator between arrays
		/// </summary>
		string arraySeparator = "|";

		/// <summary>
		/// Separator of action, which are null in program action
		/// </summary>
		string innerSeparator = "-";

		/// <summary>
		/// Longest separator between items
		/// </summary>
		string itemSeparator = Environment.NewLine;

		#region init

		/// <summary>
		/// Sets the static path that all instances share.
		/// </summary>
		public Logger(string sLogPath)
		{
			logPath = sLogPath;
		}

		/// <summary>
		/// Zavření streamu. Musí se provést před ukončením programu.
		/// </summary>
		public void Close()
		{
			// Level None skips closing, but Initialize never opens a writer in that case.
			if ((Level & LogLevel.Base) != LogLevel.Base) return;

			lock(this)
			{
				if (writer != null)
				{
					WriteSb(new StringBuilder(enterSeparator + " ********** Log Ended ****************"));
					writer.Close();
					writer = null;
					// The length check stops with the writer. Only a check already waiting for
					// this lock can still run after Close.
					timerFileLengthCheck.Dispose();
				}
			}
		}

		#endregion


		#region initializing and accessing class

		/// <summary>
		/// Při překročení max length se log soubory posunou a založí se nový. Volá se z timeru.
		/// </summary>
		/// <param name="state"></param>
		void DeleteFileIfLengthExceeded(object state)
		{
			// Runs on the timer thread. Locking on the logger keeps writes out during rotation.
			lock (this)
			{
				// The path already has the file name after Initialize, so this only appends it
				// when it is missing.
				if (!logPath.Contains("ATran.log")) logPath += "\\ATran.log";

				if (!File.Exists(LogPath)) File.CreateText(LogPath);

				FileInfo fi = new FileInfo(logPath);

				if ((Level & LogLevel.Advanced) == LogLevel.Advanced)
				{
					LogProcess();
					Log(new object[] { "LogLength", fi.Length, logMaxLength });
				}

				// When over the limit, the files shift up by one suffix number, ATran.log to
				// ATran.log1, log1 to log2, and so on. The highest number is overwritten first,
				// then a fresh file is opened.
				if (fi.Length > logMaxLength) // velkost je vacsie ako maximum, ktore sme si dovolil, vymaze súbor
				{
					Log("StartingLoggerDelete");
					if (writer != null) writer.Close();

					string oldPath = logPath;
					string path = logPath;
					bool baseCopyFailed = false;

					// With logFileCount 4 the loop runs i = 4..0. It copies log3 to log4, log2 to
					// log3, log1 to log2, and the base file to log1.
					for (int i = logFileCount; i >= 0; i--)
					{

						try
						{
							if (i != 1) oldPath = logPath + (i - 1); else oldPath = logPath;
							path = logPath + i; // nastavenie su cesty z ktorych sa to bude koprovat

							// Copy failures are swallowed so one locked file does not stop the
							// rotation.
							if (File.Exists(oldPath)) CopyForEveryone(oldPath, path);
						}
						catch (Exception) { if (i == 1) baseCopyFailed = true; }
					}


					// append false truncates the base file after its contents were copied to
					// suffix 1. When that copy failed, the base file is kept and appended to.
					writer = GetStreamForEveryone(logPath, baseCopyFailed);
					writer.AutoFlush = true;
					Log("AfterStartingLoggerDelete");
				}
			}
		}

		public Logger() { }

		/// <summary>
		/// Zakládá strem pre zapisovanie do súboru a nastvuje callback a timer
		/// </summary>
		public void Initialize()
		{
			if (string.IsNullOrEmpty(App.m_LogDirectory))
				return;

			// Runs before the file name is appended, so logPath is still the directory here.
			if (!Directory.Exists(LogPath)) Directory.CreateDirectory(logPath);

            logPath += "\\ATran.log";

			// The level is fixed to All here and is not read from config.
			string level = "All";

			switch (level)
			{
				case "None": logLevel = LogLevel.None; break;
				case "All": logLevel = LogLevel.All; break;
				case "Base": logLevel = LogLevel.Base; break;
				case "Methods": logLevel = LogLevel.Methods; break;
				case "Exceptions": logLevel = LogLevel.Exceptions; break;
				case "Advanced": logLevel = LogLevel.Advanced; break;
				default: logLevel = LogLevel.All; break;
			}

			if (logPath == null) logLevel = LogLevel.None;
			if (logLevel == LogLevel.None) return;

			logFileCount = DEFAULT_LOG_FILE_COUNT;

			// A missing or non-numeric Log_File_Count keeps the default of 4.
			level = ConfigurationManager.AppSettings["Log_File_Count"];
			if (level != null) try { logFileCount = Convert.ToInt32(level); }
				catch { };

			logMaxLength = DEFAULT_MAX_LENGTH;

			level = ConfigurationManager.AppSettings["Log_File_Max_Length"];
			// The value is parsed as Int32, so sizes above about 2 GB fall back to the default of
			// 4 MB.
			if (level != null) try { logMaxLength = Convert.ToInt32(level); }
				catch { };

			// This fixed format replaces DEFAULT_DATE_FORMAT.
			dateFormat = "dd.MM.yyyy HH:mm:ss";
			
			// AutoFlush writes each line right away, so entries survive a crash or
			// Environment.Exit.
			writer = GetStreamForEveryone(logPath, true);
			writer.AutoFlush = true;

			timerFileLengthCheckCallback = new TimerCallback(DeleteFileIfLengthExceeded);
			// The first check runs right away, then every 900000 ms, which is 15 minutes.
			timerFileLengthCheck = new Timer(timerFileLengthCheckCallback, null, 0, 900000);
		}

		public long LogMaxLength
		{
			get { return logMaxLength; }
			set { logMaxLength = value; }
		}

		/// <summary>
		/// An empty path falls back to the current directory, and that fallback is also stored.
		/// </summary>
		public static string LogPath
		{
			set { logPath = value; }
			get
			{
				if (string.IsNullOrEmpty(logPath))
				{
					logPath = Environment.CurrentDirectory;
					return logPath;
				}
				else
					return logPath;
			}
		}

		public string Indent
		{
			set { indent = value; }
			get { return indent; }
		}


		/// <summary>
		/// kopírování log souboru
		/// </summary>
		/// <param name="oldPath"></param>
		/// <param name="path"></param>
		public static void CopyForEveryone(string oldPath, string path)
		{
			File.Copy(oldPath, path, true);
		}

		/// <summary>
		/// open file for writing
		/// </summary>
		/// <param name="path"></param>
		/// <param name="append"></param>
		/// <returns></returns>
		/// 
		public static StreamWriter GetStreamForEveryone(string path, bool append)
		{
			return new StreamWriter(path, append);
		}

		public LogLevel Level
		{
			set { logLevel = value; }
			get { return logLevel; }
		}

		public int FileCount
		{
			set { logFileCount = value; }
			get { return logFileCount; }
		}

		public string DateFormat
		{
			set { dateFormat = value; }
			get { return dateFormat; }
		}

		#endregion

		#region Logging

		/// <summary>
		/// Nastaví separátor mezi jednotlivými jmény parametrů
		/// </summary>
		public string Separator
		{
			set { separator = value; }
			get { return separator; }
		}

		/// <summary>
		/// Nastaví separátor mezi jednotlivými elementy pole
		/// </summary>
		public string ArraySeparator
		{
			set { arraySeparator = value; }
			get { return arraySeparator; }
		}

		/// <summary>
		/// Nastaví separátor mezi jednotlivými prvky elementů pole
		/// </summary>
		public string InnerSeparator
		{
			set { innerSeparator = value; }
			get { return innerSeparator; }
		}

		/// <summary>
		/// Nastaví separátor jednotlivých hodnot
		/// </summary>
		public string ItemSeparator
		{
			set { itemSeparator = value; }
			get { return itemSeparator; }
		}


		/// <summary>
		/// Writes one line. For an object array the elements are joined with arraySeparator, and
		/// null elements are written as innerSeparator.
		/// </summary>
		public void Log(object o)
		{
			// Skips logging until a path is set.
			if (string.IsNullOrEmpty(logPath)) return;

			if ((Level & LogLevel.Base) == LogLevel.Base)
			{
				StringBuilder sb = InitSb("     ");

				if (o is object[])
				{
					object[] oA = (object[])o;

					for (int i = 0; i < oA.Length; i++)
					{
						//pocatek radku
						if (i != 0) sb.Append(arraySeparator);

						if (oA[i] == null) sb.Append(innerSeparator);
						else sb.Append(oA[i].ToString());
					}

				}
				else
				{
					if (o == null) sb.Append(innerSeparator);
					else sb.Append(o.ToString());
				}

				WriteSb(sb);
			}
		}

		/// <summary>
		/// Writes the key, then arraySeparator, then the value formatted like Log(object). string[]
		/// is tested after object[], which also matches it through array covariance.
		/// </summary>
		public void Log(object key, object o)
		{
			if ((Level & LogLevel.Base) == LogLevel.Base)
			{
				StringBuilder sb = InitSb("     ");

				if (key != null) sb.Append(key.ToString());

				sb.Append(arraySeparator);

				if (o is object[])
				{
					object[] oA = (object[])o;

					for (int i = 0; i < oA.Length; i++)
					{
						if (i != 0) sb.Append(arraySeparator);

						if (oA[i] == null) sb.Append(innerSeparator);

						else sb.Append(oA[i].ToString());
					}
				}
				else if (o is string[])
				{
					string[] oA = (string[])o;

					for (int i = 0; i < oA.Length; i++)
					{
						if (i != 0) sb.Append(arraySeparator);

						if (oA[i] == null) sb.Append(innerSeparator);

						else sb.Append(oA[i]);
					}
				}
				else
				{
					if (o == null) sb.Append(innerSeparator);
					else sb.Append(o.ToString());
				}

				WriteSb(sb);
			}
		}

		/// <summary>
		/// Writes the method name with its parameter names, then on the next line the values.
		/// Values are matched to names by position.
		/// </summary>
		public void LogEnterMethod(MethodBase method, object[] parameters)
		{
			if ((Level & LogLevel.Methods) == LogLevel.Methods)
			{
				StringBuilder sb = InitSb(" -> ");
				AppendMethodWithParam(method, parameters, sb);
				WriteSb(sb);
			}
		}

		public void LogEnter()
		{
			if ((Level & LogLevel.All) == LogLevel.All)
			{
				StringBuilder sb = InitSb();
				sb.Append(enterSeparator);
				WriteSb(sb);
			}
		}

		public void LogStart()
		{
			if ((Level & LogLevel.Base) == LogLevel.Base)
			{
				StringBuilder sb = InitSb();
				sb.Insert(0, enterSeparator);
				sb.Append(" ********** Log Started ****************");
				WriteSb(sb);
			}
		}


		public void LogEnterMethod(string methodName)
		{
			if ((Level & LogLevel.Methods) == LogLevel.Methods)
			{
				StringBuilder sb = InitSb(" -> ");
				sb.Append(methodName);
				WriteSb(sb);
			}
		}

		public void LogEnterMethodAdvanced(string methodName)
		{
			if ((Level & LogLevel.Advanced) == LogLevel.Advanced)
			{
				StringBuilder sb = InitSb(" -> ");
				sb.Append(methodName);
				WriteSb(sb);
			}
		}

		public void LogAdvanced(object[] o)
		{
			if ((Level & LogLevel.Advanced) == LogLevel.Advanced)
			{
				StringBuilder sb = InitSb(" .. ");

				for (int i = 0; i < o.Length; i++)
				{
					sb.Append(arraySeparator);

					if (o[i] == null) sb.Append(innerSeparator);
					else sb.Append(o[i].ToString());
				}

				WriteSb(sb);
			}
		}

		public void LogAdvanced(string s)
		{
			if ((Level & LogLevel.Advanced) == LogLevel.Advanced)
			{
				StringBuilder sb = InitSb(" .. ");
				sb.Append(s);
				WriteSb(sb);
			}
		}

		private void AppendMethodWithParam(MethodBase method, object[] parameterValues, StringBuilder sb)
		{
			sb.Append(method.Name);

			ParameterInfo[] parameterInfos = method.GetParameters();

			for (int i = 0; i < parameterInfos.Length; i++)
			{
				sb.Append(separator);
				sb.Append(parameterInfos[i].Name);
			}

			sb.Append(ItemSeparator);

			for (int i = 0; i < parameterValues.Length; i++)
			{
				sb.Append(arraySeparator);

				if (parameterValues[i] == null) sb.Append(innerSeparator);
				else sb.Append(parameterValues[i].ToString());
			}
		}


		public void Flush()
		{
			// Does nothing after Close has set writer to null.
			if ((Level & LogLevel.Base) == LogLevel.Base) lock (this) if (writer != null) writer.Flush();
		}

		/// <summary>
		/// Volá počátek logování se separátorem na konci. Voláno na začátku každého logování.
		/// </summary>
		private StringBuilder InitSb()
		{
            StringBuilder sb = new StringBuilder();
			sb.Append(DateTime.Now.ToString(dateFormat));
			sb.Append(separator);
			sb.Append(Thread.CurrentThread.ManagedThreadId);
			sb.Append(separator);
			return sb;
		}

		/// <summary>
		/// Volá počátek logování se zadaným textem na konci
		/// </summary>
		/// <param name="s"></param>
		private StringBuilder InitSb(string s)
		{
            StringBuilder sb = new StringBuilder();
			sb.Append(DateTime.Now.ToString(dateFormat));
			sb.Append(separator);
			sb.Append(Thread.CurrentThread.ManagedThreadId);
			sb.Append(s);
			return sb;
		}

		/// <summary>
		/// Lines written after Close, or before Initialize, are dropped without error.
		/// </summary>
		private void WriteSb(StringBuilder sb)
        {
			lock(this)
			{
				if (writer != null)
                {
                    writer.WriteLine(sb.ToString());
                }
			}
		}

		/// <summary>
		/// Zapisuje chybu do logu s popisem a koncoucích oddělovačů
		/// </summary>
		/// <param name="exception"></param>
		public void LogException(Exception exception)
		{
			if ((Level & LogLevel.Exceptions) == LogLevel.Exceptions)
			{
				StringBuilder sb = InitSb(" !E " + Environment.UserName + " ");

				InnerLogException(exception, sb);

				WriteSb(sb);
			}
		}

		/// <summary>
		/// Zápis informací o procesu do logu. Např. využití paměti.
		/// </summary>
		void LogProcess()
		{
			Process myprocess = Process.GetCurrentProcess();

			Current.LogAdvanced(new object[] { "VMSize", myprocess.VirtualMemorySize64 });
			Current.LogAdvanced(new object[] { "PMSize", myprocess.PrivateMemorySize64 });
			myprocess.Dispose();
		}

		/// <summary>
		/// Zapíše chybu do logu bez ohledu na úroveň logování.
		/// </summary>
		/// <param name="e"></param>
		public void LogAllException(Exception e)
		{
			// With no writer, before Initialize, without a log directory or after Close, the
			// exception is not written and nothing is thrown.
			lock (this) if (writer != null) writer.WriteLine(e.ToString());

			StringBuilder sb = InitSb(" !E " + Environment.UserName + " ");

			InnerLogException(e, sb);

			WriteSb(sb);
			Flush();

			LogProcess();
			Flush();
		}

		/// <summary>
		/// Only one level of InnerException is written. Deeper exceptions are not logged.
		/// </summary>
		private void InnerLogException(Exception exception, StringBuilder sb)
		{
			sb.Append(exception.Message);
			sb.Append(exception.StackTrace);

			if (exception.InnerException != null)
			{
				sb.Append(enterSeparator);
				sb.Append(exception.InnerException.Message);
				sb.Append(exception.InnerException.StackTrace);
			}
		}

		/// <summary>
		/// Zapisuje chybu do logu včetně doplňujících dat
		/// </summary>
		/// <param name="exception"></param>
		/// <param name="objects"></param>
		public void LogException(Exception exception, object[] objects)
		{
			if ((Level & LogLevel.Exceptions) == LogLevel.Exceptions)
			{
				StringBuilder sb = InitSb(" !E " + Environment.UserName + " ");

				InnerLogException(exception, sb);

				for (int i = 0; i < objects.Length; i++)
				{
					sb.Append(arraySeparator);

					// A literal "-" is used here, not innerSeparator, so changing InnerSeparator
					// does not affect this line.
					if (objects[i] == null) sb.Append("-");
					else sb.Append(objects[i].ToString());
				}

				WriteSb(sb);
			}
		}


		/// <summary>
		/// metoda na výstupu z méty - slouží pro zvýraznění bloků metod a současně pro analýzu jejich exekuce
		/// </summary>
		/// <param name="methodName"></param>
		public void LogExitMethod(string methodName)
		{
			if ((Level & LogLevel.Methods) == LogLevel.Methods)
			{
				StringBuilder sb = InitSb(" <- ");
				sb.Append(methodName);
				WriteSb(sb);
			}
		}

		public void LogExitMethodAdvanced(string methodName)
		{
			if ((Level & LogLevel.Advanced) == LogLevel.Advanced)
			{
				StringBuilder sb = InitSb(" <- ");
				sb.Append(methodName);
				WriteSb(sb);
			}
		}


		#endregion
	}
}
