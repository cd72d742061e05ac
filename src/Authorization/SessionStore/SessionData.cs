/*
 * Converts session text to a string of decimal digits and back: the text is JSON-encoded, UTF-8
 * encoded and protected with MachineKey, and each protected byte is written as three digits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Web.Security;
using Framework.Web.Types;

namespace Hmi.Web.Authorization.SessionStore
{
  public static class SessionData
  {
    public static string Encrypt( string clearText )
    {
      var jsonString = JsonSerializer.Serialize(clearText);
      var clearBytes = Encoding.UTF8.GetBytes(jsonString);
      // Unprotect in TryDecrypt passes the same purpose string; if either one changes, existing
      // session files can no longer be read.
      var cipherBytes = MachineKey.Protect(clearBytes, "SessionInformation");
      var builder = new StringBuilder();

      foreach ( var value in cipherBytes ) {
        // D3 pads each byte to three digits, so 7 becomes "007", 255 stays "255", and the output
        // is three times the ciphertext length.
        builder.Append( value.ToString( "D3" ) );
      }

      return builder.ToString();
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public static bool TryDecrypt(string cipherText, out string clearText)
    {
      clearText = null;

      try
      {
        var cipherBytes = new List<byte>();

        // A length that is not a multiple of three makes Substring throw, and a group above 255
        // makes byte.Parse throw.
        for (var i = 0; i < cipherText.Length; i += 3)
        {
          var value = byte.Parse(cipherText.Substring(i, 3));
          cipherBytes.Add(value);
        }

        var clearBytes = MachineKey.Unprotect(cipherBytes.ToArray(), "SessionInformation");
        if (clearBytes == null) {
          throw new InvalidOperationException("Could not decrypt data.");
        }

        var jsonString = Encoding.UTF8.GetString(clearBytes);
        clearText = JsonSerializer.Deserialize<string>(jsonString);

        return true;
      }
      catch (Exception)
      {
        // Every failure, a null cipherText included, returns false and leaves clearText null.
        return false;
      }
    }
  }
}
