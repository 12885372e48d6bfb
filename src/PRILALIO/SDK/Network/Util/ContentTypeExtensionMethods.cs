/*
 * Maps ContentType values to MIME strings and back through one static table.
 */
using PRILALIO.SDK.Network.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRILALIO.SDK.Network.Util
{
    public static class ContentTypeExtensionMethods
    {
        static Dictionary<ContentType, String> ContentTypeStrings = new Dictionary<ContentType, string>
        {
            {ContentType.Text, "text/plain" },
            {ContentType.HTML, "text/html" },
            {ContentType.JPEG, "image/jpeg" },
            {ContentType.PNG, "image/png" },
            {ContentType.MPEG, "audio/mpeg" },
            {ContentType.OGG, "audio/ogg" },
            {ContentType.Audio, "audio/*" },
            {ContentType.MP4, "video/mp4" },
            {ContentType.Application, "application/*" },
            {ContentType.JSON, "application/json" },
            {ContentType.Javascript, "application/javascript" },
            {ContentType.ECMAScript, "application/ecmascript" },
            {ContentType.OctetStream, "application/octet-stream" },
            {ContentType.Zip, "application/zip" },
            {ContentType.Undefined, "" }
        };

        public static string ToContentTypeString(this ContentType type)
        {
            // A value missing from the table also yields the empty string.
            if(ContentTypeStrings.ContainsKey(type))
                return ContentTypeStrings[type];
            return "";
        }

        /// <summary>
        /// Compares each table value exactly and case-sensitively. For example, "Text/Plain" or
        /// "application/json; charset=utf-8" returns Undefined, as do null and any other unlisted
        /// string.
        /// </summary>
        public static ContentType GetContentTypeEnum(string type)
        {
            foreach(var kvp in ContentTypeStrings)
            {
                if (type == kvp.Value)
                    return kvp.Key;
            }
            return ContentType.Undefined;
        }
    }
}
