/*
 * Peer message struct whose text is marshaled as a fixed, inline, 100-character buffer.
 */
using System.Runtime.InteropServices;

namespace ElveNo
{
    internal struct AP2PMessage
    {
        public AP2PMessageType MesssageType;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)] 
        public string MessageText;
    }
}
