using System.Text;
using Newtonsoft.Json;

using System.Security.Cryptography;


public class CryptoUtil
{
    public static string CalculateMD5Hash(object inputObj)
    {
        // serialize the input to JSON, then hash it
        string inputStr = JsonConvert.SerializeObject(inputObj, Newtonsoft.Json.Formatting.None);

        return CalculateMD5Hash(inputStr);
    }

    public static string CalculateMD5Hash(string inputStr)
    {
        // step 1, calculate MD5 hash from input
        MD5 md5 = MD5.Create();
        // ASCII turns non-ASCII characters into '?', so different strings can produce the same
        // hash.
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(inputStr);
        byte[] hash = md5.ComputeHash(inputBytes);

        // step 2, convert byte array to hex string
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            // Uppercase hex, 32 characters.
            sb.Append(hash[i].ToString("X2"));
        }

        return sb.ToString();
    }
    
}
