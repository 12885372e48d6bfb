/*
 * Defines the message shapes for network traffic and a chunked byte transfer between a host and
 * its clients. The host wraps a MemoryStream with PrepareUpload, registers each receiving client
 * with BeginUpload, and copies slices out with FillBytes at an offset the caller gives. A client
 * sizes its buffer with SetupBuffer, appends each slice with SyncRead, and can take the stream
 * from GetData only once ReadPos reaches TotalBytesToRead. Both sides hash their stream through
 * the same static SHA-256 helper, so the two checksums can be compared directly.
 * ANetworkSyncArchive is a separate string store whose keys encode turn, phase, command, target
 * and context.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace ElveNo
{
    // Base network messages
    public class ANetworkMessageHeader
    {
        public int MessageSize;  // size of full expected NetworkMessage
        public int BufferSize;  // copied from NetworkMessage for consistency check
    }

    public class ANetworkMessage
    {
        public NetworkMessageType MessageType;
        public ulong FromID;
        public string TextPayload;

        // byte buffer can be used for transmitting serialzied data vs string
        public int ByteBufferSize;  // save as header info for verification, fails if don't match
        /// <summary>
        /// Excluded from both binary and XML serialization, so the bytes are not part of a
        /// serialized message; ByteBufferSize is the field that remains for checking them.
        /// </summary>
        [NonSerialized, XmlIgnore]
        public byte[] ByteBuffer;
    }

	public class ANetworkSyncArchive
	{
        protected Dictionary<string, string> Data = new Dictionary<string, string>();

        public void AddSyncValue(string syncKey, string syncVal)
        {
            // The first value for a key wins: a second add with the same key is logged and
            // dropped, rather than overwriting it or letting Dictionary.Add throw.
            if (Data.ContainsKey(syncKey))
            {
                Debug.LogWarning("Sync archive has duplicate key " + syncKey);
                return;
            }

            Data.Add(syncKey, syncVal);
        }

        public string GetValue(string syncKey)
        {
            if (!Data.ContainsKey(syncKey))
            {
                Debug.LogWarning("Attempting to check invalid sync archive key " + syncKey);
                // A missing key yields an empty string, so callers cannot tell it apart from a
                // stored empty value.
                return "";
            }

            return Data[syncKey];
        }

        /// <summary>
        /// Takes the turn and phase from AGame.Instance, so the same command on a different turn or
        /// phase produces a different key.
        /// </summary>
        public string GenerateSyncKey(string contextVal, string targetText, int commandID)
        {
            return GenerateSyncKeyFull(contextVal, targetText, commandID, AGame.Instance.TurnCount, AGame.Instance.CurrentPhase);
        }

        public string GenerateSyncKeyFull(string contextVal, string targetText, int commandID, int gameTurn, GamePhase gph)
        {
            // Example: turn 3, phase value 2, command 7, target "Hero" and context "atk" give
            // "3-2-C7-Hero-atk".
            return string.Format("{0}-{1}-C{2}-{3}-{4}", gameTurn, (int)gph, commandID, targetText, contextVal);
        }

        public void Clear()
        {
            Data.Clear();
        }
    }

    // specific buffer classes for each client
    public class ANetworkSyncBufferClientState
    {
        public int ReadPos = 0;
    }

    public class ASyncBufferRequest
    {
        public string BufferID;   // 32 max
        public int ReadPos;
    }

    public class AClientNetworkSyncBuffer
    {
        public string BufferID;  // 32 max
        private MemoryStream BufferData;
        public int ReadPos = 0;            // max length is total bytes to read
        public int TotalBytesToRead = 0;

        public MemoryStream GetData()
        {
            // Returns null until every expected byte has been written, so a partly received stream
            // is never handed out.
            if (ReadPos != TotalBytesToRead)
            {
                Debug.LogWarning(string.Format("Attempting to read sync buffer {0} but read pos is {1} / {2}", BufferID, ReadPos, TotalBytesToRead));
                return null;
            }

            return this.BufferData;
        }
        public void SyncRead(byte[] rawBytes, int byteLength)
        {
            int allowedReadLength = GetRemainingBytes();
            // Excess input is cut off: with 100 bytes expected and ReadPos at 90, a 20-byte chunk
            // writes only 10 bytes, and ReadPos becomes 100.
            if (byteLength > allowedReadLength)
            {
                Debug.LogWarning(string.Format("Client buffer {0} was passed {1} to read but only expecting {2}", BufferID, byteLength, allowedReadLength));
                // just copy what we can
                byteLength = allowedReadLength;
            }

            // The write offset comes from ReadPos, not from the sender, so chunks must arrive in
            // order and each one lands right after the previous one.
            BufferData.Seek(this.ReadPos, SeekOrigin.Begin);
            this.BufferData.Write(rawBytes, 0, byteLength);

            this.ReadPos += byteLength;
        }

        public int GetRemainingBytes()
        {
            return TotalBytesToRead - this.ReadPos;
        }

        public void SetupBuffer(int expectedBytes)
        {
            // BufferData is created only here, so this must run before SyncRead, GetData or
            // GetChecksumText; calling it again discards any bytes already received.
            this.BufferData = new MemoryStream();
            this.BufferData.Seek(0, SeekOrigin.Begin);
            ReadPos = 0;
            this.TotalBytesToRead = expectedBytes;
        }

        public float GetReadProgress()
        {
            // A transfer that expects zero bytes counts as complete, which also avoids dividing by
            // zero.
            if (TotalBytesToRead == 0)
            {
                return 1.0f;
            }

            return (float)ReadPos / (float)TotalBytesToRead;
        }

        public string GetChecksumText()
        {
            return AHostNetworkSyncBuffer.GetChecksumTextFromStream(BufferData);
        }
    }

    // Master host
    public class AHostNetworkSyncBuffer
    {
        protected string BufferID;
        protected MemoryStream MemStream;
        protected Dictionary<ulong, ANetworkSyncBufferClientState> ClientStates = new Dictionary<ulong, ANetworkSyncBufferClientState>();

        /// <summary>
        /// Stays at -1 until PrepareUpload has been called.
        /// </summary>
        public int TotalBytes = -1;

        public void PrepareUpload(MemoryStream streamToUpload, string buffID)
        {
            // The stream is rewound and kept as given, and TotalBytes records its length at this
            // moment.
            streamToUpload.Seek(0, SeekOrigin.Begin);
            this.BufferID = buffID;
            this.MemStream = streamToUpload;

            this.TotalBytes = (int) this.MemStream.Length;
        }

        public void BeginUpload(ulong clientID)
        {
            ANetworkSyncBufferClientState newClientState = new ANetworkSyncBufferClientState();
            newClientState.ReadPos = 0;
            // Dictionary.Add throws if the same client is registered twice while its earlier state
            // is still present.
            ClientStates.Add(clientID, newClientState);
        }

        public void FillBytes(byte[] writeBuffer, int byteLength, int readPos)
        {
            if (byteLength > writeBuffer.Length)
            {
                Debug.LogWarning(string.Format("FillBytes requested invalid write length {0} vs {1}", byteLength, writeBuffer.Length));
                // do a partial fill
                byteLength = writeBuffer.Length;
            }

            // readPos is an absolute byte offset into the stream, chosen by the caller; it is not
            // taken from any client state.
            this.MemStream.Seek(readPos, SeekOrigin.Begin);
            this.MemStream.Read(writeBuffer, 0, byteLength);
        }

        /// <summary>
        /// Reads the given state's ReadPos; nothing in this class advances it.
        /// </summary>
        public int GetRemainingByteLength(ANetworkSyncBufferClientState clientState)
        {
            return this.TotalBytes - clientState.ReadPos;
        }

        public ANetworkSyncBufferClientState GetClientState(ulong userID)
        {
            if (this.ClientStates.ContainsKey(userID))
            {
                return this.ClientStates[userID];
            }

            return null;
        }

        public string GetChecksumText()
        {
            return GetChecksumTextFromStream(MemStream);
        }

        /// <summary>
        /// ToArray copies the whole stream whatever its position, so the hash covers every byte;
        /// the Seek leaves the stream at its start.
        /// </summary>
        static public string GetChecksumTextFromStream(MemoryStream memStream)
        {
            // apply checksum
            memStream.Seek(0, SeekOrigin.Begin);
            byte[] bytes = memStream.ToArray();
            string hashString = "";
            // create hash
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] hash = sha256Hash.ComputeHash(bytes);

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // "X2" writes each byte as two uppercase hex digits, so the 32-byte hash
                    // becomes a 64-character string.
                    builder.Append(hash[i].ToString("X2"));
                }

                hashString = builder.ToString();
            }


            return hashString;
        }
    }
}
