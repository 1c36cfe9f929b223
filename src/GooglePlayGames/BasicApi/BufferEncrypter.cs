/*
 * Delegate that encrypts or decrypts a byte buffer, chosen by its flag.
 */
namespace GooglePlayGames.BasicApi
{
    public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);
}
