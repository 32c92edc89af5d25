using System;
using System.Security.Cryptography;

namespace ZXCommonUtils.Encryption
{
    public static class String_ZXEncryption
    {
        public static String AESEncrypt(this String sourceString, String encryptKey, int startKey = 0, int startIv = 0, PaddingMode paddingMode = PaddingMode.Zeros)
        {
            var key = encryptKey.Substring(startKey, 16);
            var iv = encryptKey.Substring(startIv, 16);
            return ZXEncryptionHelper.AESEncryptString(sourceString, key, iv, paddingMode);
        }
        
        public static String AESDecrypt(this String sourceString, String encryptKey, int startKey = 0, int startIv = 0, PaddingMode paddingMode = PaddingMode.Zeros)
        {
            var key = encryptKey.Substring(startKey, 16);
            var iv = encryptKey.Substring(startIv, 16);
            return ZXEncryptionHelper.AESDecryptString(sourceString, key, iv, paddingMode);
        }
    }
}
