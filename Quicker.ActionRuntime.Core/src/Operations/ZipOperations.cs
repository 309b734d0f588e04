/*
 * Creates, extracts and lists ZIP archives with System.IO.Compression. ParseOperation turns the
 * step's type text into a ZipOperationKind; Execute carries out one request and reports failures,
 * thrown exceptions included, as a failed ZipResult. System.IO.Compression cannot read or write
 * encrypted archives, so a request with a password fails instead of silently ignoring it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 压缩/解压原子能力。
/// </summary>
public static class ZipOperations
{
    /// <summary>
    /// 解析操作类型文本（忽略大小写）。
    /// </summary>
    /// <param name="operationKey">操作类型：zip / zipNoBase / zipFolder / unzip / zipSubfiles。</param>
    /// <returns>解析出的操作；无法识别时为 <see cref="ZipOperationKind.Unsupported"/>。</returns>
    public static ZipOperationKind ParseOperation(string? operationKey)
    {
        return (operationKey ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "zip" => ZipOperationKind.Zip,
            "zipnobase" => ZipOperationKind.ZipNoBase,
            "zipfolder" => ZipOperationKind.ZipFolder,
            "unzip" => ZipOperationKind.Unzip,
            "zipsubfiles" => ZipOperationKind.ZipSubfiles,
            _ => ZipOperationKind.Unsupported
        };
    }

    /// <summary>
    /// 执行压缩/解压。
    /// </summary>
    /// <param name="request">压缩/解压请求。</param>
    /// <returns>执行结果；IncludeResultPath 时输出 "resultPath"（压缩包路径、解压目录或压缩包内文件列表）。</returns>
    public static ZipResult Execute(ZipRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (!string.IsNullOrEmpty(request.Password))
            return ZipResult.Fail("不支持带密码的 ZIP 操作。");

        try
        {
            object resultPath;
            switch (request.Operation)
            {
                case ZipOperationKind.Zip:
                    resultPath = Compress(request, includeBaseFolder: true);
                    break;
                case ZipOperationKind.ZipNoBase:
                    resultPath = Compress(request, includeBaseFolder: false);
                    break;
                case ZipOperationKind.ZipFolder:
                    resultPath = Compress(request, request.KeepBaseFolder);
                    break;
                case ZipOperationKind.Unzip:
                    ZipFile.ExtractToDirectory(request.SourceZipFile, request.OutputPath, request.Overwrite);
                    resultPath = request.OutputPath;
                    break;
                case ZipOperationKind.ZipSubfiles:
                    using (var archive = ZipFile.OpenRead(request.SourceZipFile))
                    {
                        // Directory entries end with a slash and have no name; only files are listed.
                        resultPath = archive.Entries
                            .Where(entry => entry.Name.Length > 0)
                            .Select(entry => entry.FullName)
                            .ToList();
                    }
                    break;
                default:
                    return ZipResult.Fail("不支持的压缩操作：" + (request.OperationKey ?? "(empty)"));
            }

            return request.IncludeResultPath
                ? ZipResult.Ok(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["resultPath"] = resultPath })
                : ZipResult.Ok();
        }
        catch (Exception ex)
        {
            return ZipResult.Fail(ex.Message);
        }
    }

    private static string Compress(ZipRequest request, bool includeBaseFolder)
    {
        var source = request.SourcePath;
        var target = request.TargetZipFile;
        if (File.Exists(target))
        {
            if (!request.Overwrite)
                throw new IOException("目标文件已存在：" + target);
            File.Delete(target);
        }

        if (Directory.Exists(source))
        {
            ZipFile.CreateFromDirectory(source, target, CompressionLevel.Optimal, includeBaseFolder);
            return target;
        }

        // A single file becomes one entry named after the file.
        using var archive = ZipFile.Open(target, ZipArchiveMode.Create);
        archive.CreateEntryFromFile(source, Path.GetFileName(source));
        return target;
    }
}
