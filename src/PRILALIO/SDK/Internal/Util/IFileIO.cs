using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Internal.Enums;

namespace PRILALIO.SDK.Internal.Util;

[Preserve]
internal interface IFileIO
{
    /// <summary>
    /// If <c>null</c> will fallback to use your concrete implementation of <see cref="IDiskIO"/>.
    /// Only assign a value if you need this class to use a specific implementation. A use case for a such is, for example, to mock drive communications.
    /// </summary>
    IDiskIO DiskIO { get; set; }

    /// <summary>
    /// Most operations come in both a FilePath and a string overload, and GetPath converts a
    /// FilePath to a string.
    /// </summary>
    Task<OperationResult<string>> ReadText(FilePath path, FlowData? flowData = null);
    Task<OperationResult<string>> ReadText(string path, FlowData? flowData = null);
    Task<OperationResult<byte[]>> ReadBytes(string path, FlowData? flowData = null);
    Task<OperationResult<T>> ReadJSON<T>(FilePath path, FlowData? flowData = null);
    Task<OperationResult<T>> ReadJSON<T>(string path, FlowData? flowData = null);
    /// <summary>
    /// Write and Append take the same arguments, so swapping one for the other changes whether
    /// existing content survives.
    /// </summary>
    Task<FileIOStatus> Write(string path, Stream data, FlowData? flowData = null);
    Task<FileIOStatus> Write(FilePath path, string data, FlowData? flowData = null);
    Task<FileIOStatus> WriteJSON(FilePath path, object data, FlowData? flowData = null);
    Task<FileIOStatus> WriteJSON(string path, object data, FlowData? flowData = null);
    Task<FileIOStatus> Append(string path, Stream data, FlowData? flowData = null);
    Task<FileIOStatus> Append(FilePath path, string data, FlowData? flowData = null);
    Task<FileIOStatus> Delete(FilePath path);
    Task<FileIOStatus> Delete(string path);
    Task<FileIOStatus> DeleteDirectory(string path, bool recursive = false);
    Task<FileIOStatus> CreateDirectory(string path);
    Task<OperationResult<List<string>>> ListDirectories(string path);
    Task<OperationResult<List<string>>> ListFiles(string path);
    Task<FileIOStatus> Move(string sourcePath, string targetPath);
    /// <summary>
    /// PathExists is synchronous, unlike the other file operations here.
    /// </summary>
    bool PathExists(string path);
    bool PathExists(FilePath path);

    string GetPath(FilePath path);
}
