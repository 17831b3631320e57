/*
 * Wraps EncryptDecryptQueryString so callers can encrypt or decrypt a string with that class's
 * shared _KEY, creating a fresh helper instance on each call.
 */
using cyviDor.Util;

namespace cyviDor
{
    class UtilText
    {
        internal string Encrypt(string strValor)
        {
            EncryptDecryptQueryString oEncrypt = new EncryptDecryptQueryString();
            return oEncrypt.Encrypt(strValor, EncryptDecryptQueryString._KEY);
        }

        internal string Decrypt(string strValor)
        {
            EncryptDecryptQueryString oEncrypt = new EncryptDecryptQueryString();
            return oEncrypt.Decrypt(strValor, EncryptDecryptQueryString._KEY);
        }
    }
}
