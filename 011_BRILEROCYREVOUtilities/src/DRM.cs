// The key that FileIO XORs over the start of a video file.
using System.Security.Cryptography;
using System.Text;

namespace BRILERO.CYREVOUtilities
{
    public static class DRM
    {
        /// <summary>
        /// How many bytes at the start of a video the pattern covers.
        /// </summary>
        public const long EncrypyLength = 1024;

        /// <summary>
        /// The same user id and video uuid always give the same pattern.
        /// </summary>
        public static byte[] CreateHashPattern(string uid, string uuid)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(string.Format("{0}/{1}", uid, uuid)));
            }
        }
    }
}
