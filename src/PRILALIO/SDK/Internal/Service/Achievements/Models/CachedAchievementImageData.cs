/*
 * One cached achievement image, stored as Base64 text and decoded into bytes on first use.
 */
using System;
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    internal class CachedAchievementImageData
    {
        #region Private fields
        private byte[] _binaryData;
        #endregion

        public string Id { get; internal set; }

        public bool Achieved { get; internal set; }

        public string Base64Data { get; internal set; }

        /// <summary>
        /// Ignored by data-contract serialization, so only Base64Data carries the image.
        /// </summary>
        [IgnoreDataMember]
        public byte[] BinaryData
        {
            get
            {
                // Decodes once and keeps the result, so a later change to Base64Data is not seen.
                // A null value yields an empty array, and invalid text throws.
                return _binaryData ?? (_binaryData = Convert.FromBase64String(Base64Data ?? ""));
            }
        }
    }
}
