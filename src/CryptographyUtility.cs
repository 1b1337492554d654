/*
 * Hashes a byte array with MD5 and returns the digest as 32 lowercase hex characters, two per
 * byte.
 */
using System.Security.Cryptography;
using System.Text;

public class CryptographyUtility
{
  public static string ComputeMd5Hash(byte[] input)
  {
    MD5 md5 = System.Security.Cryptography.MD5.Create();
    byte[] data = md5.ComputeHash(input);
    StringBuilder sb = new System.Text.StringBuilder();
    for (int i = 0; i < data.Length; i++)
      sb.Append(data[i].ToString("x2"));
    return sb.ToString();
  }
}
