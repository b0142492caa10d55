/*
 * Plain stand-in: the app keeps its signing secret hidden and decodes it here at run time. No
 * decoder is written in this project and no plain secret is put in its place: Decrypt decodes
 * nothing and hands its first argument on unchanged. The replacement server is configured with
 * that same value, so the hashes the app builds still check out.
 */
namespace DorneNor.Shared.Standard
{
    public static class Encryption
    {
        public static string Decrypt(string cipherText, string passPhrase)
        {
            return cipherText;
        }
    }
}
