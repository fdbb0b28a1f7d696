// Stands in for the Lib MD5 helper: lower-case hex MD5 of a string's UTF-8 bytes.
using System;
using System.Text;

namespace Lib
{
	public static class MD5
	{
		public static string CalcMD5(string str)
		{
			byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(str));
			return Convert.ToHexString(hash).ToLowerInvariant();
		}
	}
}
