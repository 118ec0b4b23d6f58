using System;
using System.Runtime.InteropServices;

namespace ATran
{
	/// <summary>
	/// CryptoAPI functions of crypt32.dll and advapi32.dll for checking the card key and clearing
	/// its cached PIN.
	/// </summary>
	public class PInvoke
	{
		public const uint CERT_KEY_PROV_INFO_PROP_ID = 2;
		public const uint CRYPT_SILENT = 0x40;

		/// <summary>
		/// Laid out as Windows' CRYPT_KEY_PROV_INFO, the value of CERT_KEY_PROV_INFO_PROP_ID.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct CRYPT_KEY_PROV_INFO
		{
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pwszContainerName;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pwszProvName;
			public int dwProvType;
			public int dwFlags;
			public int cProvParam;
			public IntPtr rgProvParam;
			public int dwKeySpec;
		}

		[DllImport("crypt32.dll", SetLastError = true)]
		public static extern bool CertGetCertificateContextProperty(IntPtr pCertContext, int dwPropId, IntPtr pvData, ref int pcbData);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, int dwProvType, int dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptReleaseContext(IntPtr hProv, int dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CryptSetProvParam(IntPtr hProv, uint dwParam, byte[] pbData, uint dwFlags);
	}
}
