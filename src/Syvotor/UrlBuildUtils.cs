/*
 * Static helpers for ad requests. Two of them turn text into SHA-1 or MD5 digests written as
 * lowercase hex, and one gives a coarse device type from the model name. SnapAdSize reads the size
 * tables held by the UrlBuilder instance and picks the largest listed size that fits a requested
 * size.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Syvotor
{
	public static class UrlBuildUtils
	{
		public static string Sha1(string strToEncrypt)
		{
			UTF8Encoding ue = new UTF8Encoding();
			byte[] bytes = ue.GetBytes(strToEncrypt);
			
			// hash bytes
			SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
			byte[] hashBytes = sha1.ComputeHash(bytes);
			
			// Convert the hash bytes to a string (base 16)
			string hashString = "";
			
			for (int i = 0; i < hashBytes.Length; i++)
			{
				// Each byte becomes two lowercase hex digits, so 0x0a gives "0a" and not "a".
				hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
			}
			
			return hashString.PadLeft(32, '0');
		}

		public static string Md5Sum(string strToEncrypt)
		{
			UTF8Encoding ue = new UTF8Encoding();
			byte[] bytes = ue.GetBytes(strToEncrypt);
			
			// hash bytes
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] hashBytes = md5.ComputeHash(bytes);
			
			// Convert the hash bytes to a string (base 16)
			string hashString = "";
			
			for (int i = 0; i < hashBytes.Length; i++)
			{
				hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
			}
			
			return hashString.PadLeft(32, '0');
		}

		public static string GetDevType()
		{
			// The match ignores case, and iPhone is checked before iPad.
			if (SystemInfo.deviceModel.ToLower().Contains("iphone"))
				return "smartphone";

			if (SystemInfo.deviceModel.ToLower().Contains("ipad"))
				return "tablet";

			return "other";
		}

		/// <summary>
		/// Returns the first width and height pair that is no larger than size, e.g. a 320x480
		/// interstitial gives 300x250.
		/// </summary>
		public static Vector2 SnapAdSize(Vector2 size, bool isBanner)
		{
			int[] widths = isBanner ? UrlBuilder.GetInstance().bWidths : UrlBuilder.GetInstance().iWidths;
			int[][] heights = isBanner ? UrlBuilder.GetInstance().bHeights : UrlBuilder.GetInstance().iHeights;

			for(int i = 0; i < widths.GetLength(0); i++)
			{
				if (size.x >= widths[i])
				{
					for(int j = 0; j < heights[i].GetLength(0); j++)
					{
						if (size.y >= heights[i][j])
						{
							size.Set(widths[i], heights[i][j]);
							return size;
						}
					}
				}
			}

			// An interstitial that fits no listed size tries the banner list, e.g. 250x100 becomes
			// 216x54; if no banner fits either, the result is zero.
			if (!isBanner)
				return SnapAdSize(size, true);

			return Vector2.zero;
		}
	}
}
