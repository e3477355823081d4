/*
 * Turns non-negative numbers into short display strings by rounding to integer text and cutting
 * whole groups of three digits. StringUnitSix keeps up to six digits with a thousands comma and
 * adds one letter for the groups it dropped. StringUnit keeps up to three leading digits with a
 * decimal point and takes its suffix from the unit table. Both return "0" at or below their
 * threshold and when the number has more digits than their suffixes cover.
 */
using UnityEngine;

public class Conversion : MonoBehaviour {

	/// <summary>
	/// Suffix for each group of three digits, indexed by (digit count - 1) / 3; its 41 entries let
	/// StringUnit handle up to 123 digits.
	/// </summary>
	static string[] unit = new string[]{"", "k", "M", "B", "T", "aa", "bb", "cc", "dd", "ee", "ff", "gg", "hh", "ii", "jj", "kk", "ll", "mm", "nn", "oo", "pp", "qq", "rr", "ss", "tt", "uu", "vv", "ww", "xx", "yy", "zz", "AA", "BB", "CC", "DD", "EE", "FF", "GG", "HH", "II", "JJ"};

	public static string StringUnitSix(float v)
	{
		string s;
		if(v <= 0)
		{
			s = "0";
		}
		else
		{
			// The "0" format rounds to an integer, 0.3 giving "0"; very large floats are not
			// guaranteed to give plain digits.
			s = v.ToString("0");
		}
		int len = s.Length;
		if(len <= 6)
		{
			if(len <= 3)
			{
				return s;
			}
            else
            {
                return s.Insert(len - 3, ",");
            }
		}
		else if(len <= 9)
		{
			s = s.Remove(len - 3, 3);
			// Example: 1234567 has 7 digits; removing the last three leaves "1234", and the comma
			// at index 1 gives "1,234K".
			return s.Insert(len - 6, ",")+"K";
		}
		else if(len <= 12)
		{
			s = s.Remove(len - 6, 6);
			return s.Insert(len - 9, ",")+"M";
		}
		else if(len <= 15)
		{
			s = s.Remove(len - 9, 9);
			return s.Insert(len - 12, ",")+"G";
		}
		else if(len <= 18)
		{
			s = s.Remove(len - 12, 12);
			return s.Insert(len - 15, ",")+"T";
		}
		else if(len <= 21)
		{
			s = s.Remove(len - 15, 15);
			return s.Insert(len - 18, ",")+"P";
		}
		else if(len <= 24)
		{
			s = s.Remove(len - 18, 18);
			return s.Insert(len - 21, ",")+"E";
		}
		else if(len <= 27)
		{
			s = s.Remove(len - 21, 21);
			return s.Insert(len - 24, ",")+"Z";
		}
		else if(len <= 30)
		{
			s = s.Remove(len - 24, 24);
			return s.Insert(len - 27, ",")+"Y";
		}
        return "0";
	}

	public static string StringUnit(double v){
		string s;
		if (v <= 0.9f)
            s = "0";
		else
			s = v.ToString ("##");
		int len = s.Length;
		if (len <= 3){
			return s;
		}else if (len <= unit.Length * 3) {
			int groups = len / 3;
			int remainder = len % 3;
			if (remainder == 1) {
				// Digits are cut, not rounded. Example: 1500 has 4 digits (remainder 1), so "150"
				// is kept, the point makes "1.50", the trailing zero goes and unit[1] gives
				// "1.5k".
				s = s.Remove ((len+2) - 3 * groups, 3 * groups - 2);
				s = s.Insert (1, ".");
				if(s.EndsWith("0"))
					s = s.Remove (s.Length -1, 1);
			}
			else if (remainder == 2) {
				s = s.Remove ((len+1) - 3 * groups, 3 * groups - 1);
				s = s.Insert (2, ".");
			} else {
				// Example: 123456 has 6 digits (remainder 0), so "123" is kept with no point and
				// unit[5 / 3] gives "123k".
				s = s.Remove ((len+3) - 3 * groups, 3 * groups - 3);
			}
			return s + unit [(len - 1) / 3];
		}else
			return "0";
	}

}

/// <summary>
/// Lets whole numbers be shown in units too: 12345.StringUnit() gives "12.3k".
/// </summary>
public static class ConversionExtensions
{
	public static string StringUnit(this int v)
	{
		return Conversion.StringUnit(v);
	}
}
