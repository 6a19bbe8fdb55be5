// Stand-in for the agent's security helper (Torritix.DordeTor.Client.SecurityHelper): the plug-in registers it and calls none of its members.
namespace Torritix.DordeTor.Client.SecurityHelper
{
    /// <summary>
    /// Encryption helper.
    /// </summary>
    public interface IEncryptionDecryption
    {
    }

    /// <summary>
    /// Encryption helper.
    /// </summary>
    public class EncryptionDecryption : IEncryptionDecryption
    {
    }
}
