/*
 * Reads the shipped App.config through Config: a present key gives true with its value and
 * message, a missing one false, a null value and the not-given message; ConvertToIntNull gives
 * null for empty or non-numeric text.
 */
using Xunit;

namespace ATran.Tests
{
	/// <summary>
	/// Config as App_Startup uses it, over the shipped src/App.config.
	/// </summary>
	public class ConfigTests
	{
		[Fact]
		public void RequiredSettingsAreShippedAndAMissingKeyIsNotGiven()
		{
			string value = null, message = null;
			Assert.True(Config.GetConfigString("Cert_Issuer", ref value, ref message));
			Assert.Equal("Hodnota Cert_Issuer: " + value, message);
			Assert.True(Config.GetConfigString("CASE_URL", ref value, ref message));
			Assert.StartsWith("http", value);

			Assert.False(Config.GetConfigString("Neexistujici_Klic", ref value, ref message));
			Assert.Null(value);
			Assert.Equal("Hodnota Neexistujici_Klic: Nezadána", message);
		}

		[Fact]
		public void ConvertToIntNullGivesNullForEmptyOrNonNumber()
		{
			Assert.Equal(4194304, Config.ConvertToIntNull("4194304"));
			Assert.Null(Config.ConvertToIntNull(""));
			Assert.Null(Config.ConvertToIntNull("4 MB"));
		}
	}
}
