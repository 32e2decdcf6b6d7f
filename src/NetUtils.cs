/*
 * Percent-encodes reserved characters and deletes any characters named in dontAllow, editing the
 * string in place as it walks it. The index is adjusted after each removal or insertion so that no
 * character is skipped or checked twice.
 */
using UnityEngine;
using System.Collections.Generic;

public class NetUtils
{
	/// Encode a string to be a valid URL
	public static string URLEncode(string str, params char[] dontAllow)
	{
		// The two arrays are parallel: symbols[j] is the escape code for symbols_real[j].
		string[] symbols = new string[] {"%25", "%20", "%21", "%2A", "%27", "%28", "%29", "%3B", "%3A", "%40", "%26", "%3D", "%2B", "%24", "%2C", "%2F", "%3F", "%23", "%5B", "%5D" };
		char[] symbols_real = new char[] { '%', ' ', '!', '*', '\'', '(', ')', ';', ':', '@', '&', '=', '+', '$', ',', '/', '?', '#', '[', ']' };

		bool skip = false;
		for (int i = 0; i < str.Length; i++)
		{
			for (int j = 0; j < dontAllow.Length; j++)
			{
				if (str[i] == dontAllow[j])
				{
					str = str.Remove(i, 1);
					// Stepping back means the character that shifts into position i is checked
					// next. A character in both lists is removed, not encoded.
					i--;
					skip = true;
					break;
				}
			}

			if (skip)
			{
				skip = false;
				continue;
			}

			for (int j = 0; j < symbols_real.Length; j++)
			{
				if (str[i] == symbols_real[j])
				{
					str = str.Remove(i, 1);
					str = str.Insert(i, symbols[j]);
					// Together with the loop's increment, this skips all three inserted
					// characters, so the new '%' is not encoded again. For example, "a b" becomes
					// "a%20b".
					i += 2;
					break;
				}
			}
		}

		return str;
	}
}
