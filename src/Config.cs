/*
 * Reads named appSettings values. A missing, empty or unreadable setting gives false and a message
 * naming it. It also parses optional integers.
 */
using System;
using System.Configuration;

namespace ATran
{
	public class Config
	{
		public static bool GetConfigString(string sParamName, ref string sParamValue, ref string sMessage)
		{
			try
			{
				// Even when false is returned, sParamValue holds what was read, null or empty.
				sParamValue = ConfigurationManager.AppSettings[sParamName];
				if (string.IsNullOrEmpty(sParamValue))
				{
					sMessage = "Hodnota " + sParamName + ": Nezadána";
					return false;
				}

				sMessage = "Hodnota " + sParamName + ": " + sParamValue;
				return true;
			}
			catch(Exception ex)
			{
				sMessage = "Hodnota " + sParamName + " nezjištěna: " + ex.Message;
				return false;
			}
		}

		// get nullable configuration value
		public static int? ConvertToIntNull(string sInt)
		{
			try
			{
				if (string.IsNullOrEmpty(sInt))
					return null;

				// Non-numeric or out-of-range text is caught and gives null.
				return Convert.ToInt32(sInt);
			}
			catch
			{
				return null;
			}
		}
	}
}
