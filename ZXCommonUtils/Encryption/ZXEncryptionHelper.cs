using System;
using System.Security.Cryptography;
using System.Text;
using ZXCommonUtils.Log;

namespace ZXCommonUtils.Encryption
{
    public class ZXEncryptionHelper
    {
        public static String AESEncryptString(String data, String keyString, String ivString, PaddingMode paddingMode = PaddingMode.Zeros)
        {
            try
            {
                var key = Encoding.UTF8.GetBytes(keyString);
                var iv = Encoding.UTF8.GetBytes(ivString);
                RijndaelManaged rgbCipher = new RijndaelManaged();
                // 加密模式为CBC
                rgbCipher.Mode = CipherMode.CBC;
                // 补码方式由参数指定，默认为Zeros全零方式
                rgbCipher.Padding = paddingMode;
                // 密钥大小为128位
                rgbCipher.KeySize = 128;
                // 加密块的大小为128位
                rgbCipher.BlockSize = 128;
                rgbCipher.IV = iv;
                rgbCipher.Key = key;
                var transform = rgbCipher.CreateEncryptor(rgbCipher.Key, rgbCipher.IV);
                var encoding = Encoding.UTF8;
                var supplemental = new String('\0', 16 - encoding.GetBytes(data).Length % 16);
                var bytes = encoding.GetBytes(data + supplemental);
                var enBytes = transform.TransformFinalBlock(bytes, 0, bytes.Length);
                return Convert.ToBase64String(enBytes);
            }
            catch (Exception e)
            {
                ZXConsole.Error("AESEncryptString Exception:" + e.Message);
            }
            return "";
        }
        public static String AESDecryptString(String data, String keyString, String ivString, PaddingMode paddingMode = PaddingMode.Zeros)
        {
            try
            {
                var key = Encoding.UTF8.GetBytes(keyString);
                var iv = Encoding.UTF8.GetBytes(ivString);
                RijndaelManaged rgbCipher = new RijndaelManaged();
                // 加密模式为CBC
                rgbCipher.Mode = CipherMode.CBC;
                // 补码方式由参数指定，默认为Zeros全零方式
                rgbCipher.Padding = paddingMode;
                // 密钥大小为128位
                rgbCipher.KeySize = 128;
                // 加密块的大小为128位
                rgbCipher.BlockSize = 128;
                rgbCipher.IV = iv;
                rgbCipher.Key = key;
                
                
                var transform = rgbCipher.CreateDecryptor(rgbCipher.Key, rgbCipher.IV);

                var bytes = Convert.FromBase64String(data);

                var deByres = transform.TransformFinalBlock(bytes, 0, bytes.Length);

                return Encoding.UTF8.GetString(deByres).TrimEnd('\0');
            }
            catch (Exception e)
            {
                ZXConsole.Error("AESDecryptString Exception:" + e.Message);
            }
            return "";
        }
    }
}
