/*
 * Static helpers with no shared state other than three regexes compiled once when the type loads.
 * They convert between DateTime and FILETIME, between bytes and hex or octet strings, and between
 * name/value collections and query strings. They also wrap URL encoding, split and join strings,
 * split and validate email addresses and domains, and match wildcard patterns.
 * QueryStringToNameValueCollection builds on Split, and the string-to-hex helpers are layered on
 * the byte converters.
 */
namespace PellaLor.Enterprise.Tools
{
   using System;
   using System.Collections;
   using System.Collections.Specialized;
   using System.Text.RegularExpressions;
   
   public sealed class CommonFunc
   {
      /// <summary>
      /// The initializers use const strings declared further down; consts are compile-time values,
      /// so declaration order does not matter.
      /// </summary>
      private static Regex _fullemailValidatorRegEx = new Regex(ValidateEmailAndDomainRegEx, RegexOptions.Compiled);
      private static Regex _emailValidatorRegEx = new Regex(ValidateEmailRegEx, RegexOptions.Compiled);
      private static Regex _domainValidatorRegEx = new Regex(ValidateDomainRegEx, RegexOptions.Compiled);

      /// <summary>
      /// The user part starts with a letter, digit or underscore, may hold '-', '.' or '_' inside,
      /// and must end with a letter, digit or underscore: "a.b" matches, but ".a" and "a." do not.
      /// </summary>
      public const string ValidateEmailRegEx = @"^([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._]*[a-zA-Z0-9_])?)$";   
      public const string ValidateEmailAndDomainRegEx = @"^([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._]*[a-zA-Z0-9_])?)@([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._]*[a-zA-Z0-9])?)\.([a-zA-Z0-9_]+[a-zA-Z0-9-._]*[a-zA-Z0-9])$";
      public const string ValidateDomainRegEx = @"^([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._]*[a-zA-Z0-9])?)\.([a-zA-Z0-9_]+[a-zA-Z0-9-._]*[a-zA-Z0-9])$";
   	
      public static long ToFileTimeUtc(DateTime dt)
      {
         // A DateTime whose Kind is Unspecified is treated as local time by ToUniversalTime.
         return dt.ToUniversalTime().ToFileTimeUtc();
      }

      public static DateTime FromFileTimeUtc(long fileTimeUtc)
      {
         // The result has Kind Local, so ToFileTimeUtc on it round-trips to the same tick count.
         return DateTime.FromFileTimeUtc(fileTimeUtc).ToLocalTime();
      }

      public static string ConvertToOctetString(byte[] values)
      {
         return ConvertToOctetString(values, false, false);
      }

      public static string ConvertToOctetString(byte[] values, bool isAddBackslash)
      {
         return ConvertToOctetString(values, isAddBackslash, false);
      }

      /// <summary>
      /// Example: {0x0A, 0xFF} with backslashes gives \0a\ff, and with upper case gives \0A\FF. The
      /// capacity ignores the backslashes and only sets the initial size.
      /// </summary>
      public static string ConvertToOctetString(byte[] values, bool isAddBackslash, bool isUpperCase)
      {
         string slash= (isAddBackslash ? @"\" : string.Empty);
         string formatTxt= (isUpperCase ? @"X2" : @"x2");
         int valuesLength= values.Length;

         System.Text.StringBuilder sb = new System.Text.StringBuilder(valuesLength*2);
         for( int i=0; i!=valuesLength; ++i)
         {
            sb.Append(slash);
            sb.Append(values[i].ToString(formatTxt));
         }
         return sb.ToString();
      }

      /// <summary>
      /// Two hex digits make one byte: "0aFF" gives {0x0A, 0xFF}. With an odd length, the last
      /// Substring(i,2) runs past the end and throws ArgumentOutOfRangeException.
      /// </summary>
      public static byte[] ConvertHexStringToBytes(string hex)
      {
         hex = hex.ToUpper();
         int len2 = hex.Length;
         byte[] bs = new byte[len2/2];

         int j=0;
         for(int i = 0; i < len2; i+=2)
         {
            bs[j++]=Convert.ToByte(hex.Substring(i,2),16);
         }

         return bs;
      }

      public static string ConvertHexStringToString(string hex)
      {
         byte[] bytes = ConvertHexStringToBytes(hex);
         // ASCII decoding turns every byte above 0x7F into '?'.
         return System.Text.Encoding.ASCII.GetString(bytes);
      }

      public static string ConvertBytesToHexString(byte[] b)
      {
         return ConvertBytesToHexString(b, b.Length);
      }

      /// <summary>
      /// length must not exceed b.Length, or b[i] throws IndexOutOfRangeException.
      /// </summary>
      public static string ConvertBytesToHexString(byte[] b, int length)
      {
         System.Text.StringBuilder sb= new System.Text.StringBuilder(length*2);
         for(int i=0; i<length;++i)
         {
            sb.AppendFormat("{0:X2}",b[i]);
         }
         return sb.ToString();
      }

      public static string ConvertStringToHexString(string str)
      {
         // Non-ASCII characters become '?' before encoding, so they come out as 3F.
         byte[] bytes= System.Text.Encoding.ASCII.GetBytes(str);
         return ConvertBytesToHexString(bytes);
      }

      public static string UrlDecode(string url)
      {
         return System.Web.HttpUtility.UrlDecode(url);
      }

      public static string UrlEncode(string url)
      {
         return System.Web.HttpUtility.UrlEncode(url);
      }


      /// <summary>
      /// Split an email into user and domain
      /// </summary>
      /// <param name="email"> email. required</param>
      /// <returns> if email is valid, return a string array contains user (index0) and domain (index1). Or return null </returns>
      public static string[] ExtractEmailParts(string email)
      {
         string [] emailParts = null;
         int domainStart = email.LastIndexOf('@');
         if(-1 != domainStart)
         {  
            emailParts = new string[2];
            emailParts[0] = email.Substring(0,domainStart); //email user
            emailParts[1] = email.Substring( domainStart + 1); // email domain
         }
         return emailParts;
      }

      public static string[] Split(string data, string separator)
      {
         if(data == null || data.Length == 0)
         {
            return new string[0];
         }

         ArrayList arraylist = new ArrayList();

         int separatorlength = separator.Length;
         int i=0;
         int j=0;
         // Empty pieces are kept: "a,,b" with "," gives "a", "", "b", and a trailing separator
         // adds a final "".
         while((i = data.IndexOf(separator,j)) != - 1)
         {
            arraylist.Add(data.Substring(j,i - j));
            j = i + separatorlength;
         }
         arraylist.Add(data.Substring(j));

         return (arraylist.ToArray(typeof(string))) as string[];
      }

      /// <summary>
      /// The separator follows every element, including the last: {"a","b"} with ";" gives "a;b;".
      /// A null or empty array gives null, not "".
      /// </summary>
      public static string Combine(string[] data, string separator){
         if(data == null || data.Length == 0)
         {
            return null;
         }

         int datacount = data.Length;
         System.Text.StringBuilder enterprises = new System.Text.StringBuilder(256);
         for(int i = 0; i != datacount; i++)
         {
            enterprises.Append(data[i]);
            enterprises.Append(separator);
         }
         return enterprises.ToString();
      }

      public static string NameValueCollectionToQueryString(NameValueCollection coll)
      {
         System.Text.StringBuilder sb= new System.Text.StringBuilder(256);

         int n= 0;
         foreach(string key in coll.AllKeys)
         {
            if( n!= 0)
            {
               sb.Append('&');
            }
            sb.Append(key);
            sb.Append('=');
            // Values are not URL-encoded. Reading by index returns all values stored under that
            // key, joined with commas.
            sb.Append(coll[n]);
            ++n;
         }
         return sb.ToString();
      }

      public static NameValueCollection QueryStringToNameValueCollection(string querystring)
      {
         NameValueCollection coll=new NameValueCollection();
         string[] arrParams = Split(querystring,"&");
         foreach(string strParam in arrParams)
         {
            string[] keyValue = Split(strParam,"=");
            // "a=1&b&c=x=y" gives a="1" and b="", and skips c because it splits into three parts.
            // A repeated key overwrites the earlier value.
            if(keyValue.Length == 1)
            {
               coll[keyValue[0]]="";
            }         
            else if(keyValue.Length == 2)
            {
               coll[keyValue[0]]=keyValue[1];
            }
         }
         return coll;
      }

      public static bool WildcardMatch(string[] patterns,string s,bool caseSensitive)
      {
         foreach(string pattern in patterns)
         {
            if(WildcardMatch(pattern,s,caseSensitive))
               return true;
         }
         return false;
      }

      /// <summary>
      /// '*' matches any run of characters, including none, and '?' matches exactly one. A pattern
      /// without wildcards needs exact equality. Case-insensitive mode lowers both strings first.
      /// </summary>
      public static bool WildcardMatch(string pattern, string s, bool caseSensitive)
      {
         char[] wildCards= new char[]{'*', '?' };

         if(!caseSensitive)
         {
            pattern= pattern.ToLower();
            s= s.ToLower();
         }

         if(pattern.IndexOfAny(wildCards)==-1)
            return s == pattern;

         int sIndex=0, patternIndex=0;

         // Match the start of the pattern with no wildcards
         for(; sIndex < s.Length && patternIndex<pattern.Length && pattern[patternIndex]!='*'; sIndex++, patternIndex++)
            if(pattern[patternIndex]!=s[sIndex] && pattern[patternIndex]!='?')
               return false;

         // Check to make sure we didn't match everything before the for loop exited.
         if(patternIndex == pattern.Length)
            return s.Length==pattern.Length;

         // These record where to resume after the last '*': on a mismatch the pattern goes back to
         // just after the star, and the source start moves one character on. Example: "a*c"
         // against "abc": 'c' fails on 'b', then the retry at the next source position matches
         // 'c', and the result is true.
         int back2StarPatternIndex=0;
         int back2StarSourceIndex=0;
         while(sIndex<s.Length)
         {
            if(patternIndex< pattern.Length && pattern[patternIndex]=='*')
            {
               if(patternIndex++>=pattern.Length)
                  return true;

               // keep track of back to star incase the back to star match fails
               back2StarPatternIndex=patternIndex;
               back2StarSourceIndex=sIndex+1;
               continue;
            }
            else if(patternIndex>=pattern.Length || (pattern[patternIndex]!=s[sIndex] && pattern[patternIndex]!='?'))
            {
               // We haven't hit a wildcard yet so we fail. One more resort tried if there was a previous
               // wild card star
               patternIndex=back2StarPatternIndex;
               sIndex=back2StarSourceIndex++;
               continue;
            }
            patternIndex++;
            sIndex++;
         }

         // There might still be some charecters left after the source terminated in which case we need to see if
         // the rest of the pattern is a bunch of '*'s. If so condition is true.
         while(patternIndex < pattern.Length && pattern[patternIndex]=='*')
         {
            patternIndex++;
         }

         // If we reached the end we made it. 
         return patternIndex>=pattern.Length;
      }

      public static bool ValidateEmail(string email)
      {
         // This checks the full user@domain form; ValidateDomain checks the domain alone.
         return _fullemailValidatorRegEx.Match(email).Success;
      }

      public static bool ValidateDomain(string domain)
      {
         return _domainValidatorRegEx.Match(domain).Success;
      }
   }
}
