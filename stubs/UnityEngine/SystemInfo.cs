// Stand-in for UnityEngine's SystemInfo (headless): a device id that stays the same for this machine and user.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        private static string s_DeviceUniqueIdentifier;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceUniqueIdentifier == null)
                {
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    s_DeviceUniqueIdentifier = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return s_DeviceUniqueIdentifier;
            }
            set { s_DeviceUniqueIdentifier = value; }
        }
    }
}
