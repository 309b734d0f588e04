using System;
using System.Collections.Generic;
using Quicker.ActionRuntime.Core.Operations;
using Quicker.ActionRuntime.Scripting.Internal;

namespace Quicker.ActionRuntime.Scripting.Api;

/// <summary>
/// 可用脚本对外暴露的 JS 文件 API。
/// </summary>
public sealed class ScriptFileApi
{
    internal ScriptFileApi(ScriptContextFacade ctx)
    {
    }

    /// <summary>
    /// 读取文本文件内容。
    /// </summary>
    /// <remarks>
    /// JS 的 <c>options</c> 是一个动态对象。
    /// 推荐写法：
    /// ```js
    /// const text = ctx.file.readText(path, { encoding: "Utf8" });
    /// ```
    /// 若不想依赖编辑器补全，也可以直接传对象字面量：
    /// ```js
    /// ctx.file.readText(path, { encoding: "Utf8" });
    /// ```
    /// </remarks>
    /// <param name="path">目标文件路径。</param>
    /// <param name="options">动态读取选项。常用字段包括 <c>encoding</c>。</param>
    /// <returns>文件中的文本内容。</returns>
    public string ReadText(string path, object options = null)
    {
        var inputs = ScriptApiOptions.CreateInputs(options);
        var readTextOptions = new ReadTextOptions
        {
            EncodingName = ReadString(inputs, "encoding"),
        };
        return FileOperations.ReadText(path, readTextOptions);
    }

    /// <summary>
    /// 写入文本文件。
    /// </summary>
    /// <remarks>
    /// JS 的 <c>options</c> 是一个动态对象。
    /// 推荐写法：
    /// ```js
    /// ctx.file.writeText(path, "content", { encoding: "Utf8", appendMode: true });
    /// ```
    /// 若不想依赖编辑器补全，也可以直接传对象字面量：
    /// ```js
    /// ctx.file.writeText(path, "content", { encoding: "Utf8", appendMode: true });
    /// ```
    /// </remarks>
    /// <param name="path">目标文件路径。</param>
    /// <param name="content">要写入的文本内容。</param>
    /// <param name="options">
    /// 动态写入选项。常用字段包括
    /// <c>encoding</c>、<c>appendMode</c>、<c>addNewLine</c>、<c>newLineChars</c>、<c>addUtf8Bom</c>。
    /// </param>
    public void WriteText(string path, string content, object options = null)
    {
        var inputs = ScriptApiOptions.CreateInputs(options);
        var writeOptions = new WriteTextOptions
        {
            EncodingName = ReadString(inputs, "encoding"),
            AppendMode = ReadBool(inputs, "appendMode"),
            AddNewLine = ReadBool(inputs, "addNewLine"),
            NewLineChars = ReadString(inputs, "newLineChars"),
            AddUtf8Bom = ReadBool(inputs, "addUtf8Bom"),
        };
        FileOperations.WriteText(path, content, writeOptions);
    }

    /// <summary>
    /// 创建一个临时文件路径。
    /// </summary>
    /// <param name="ext">扩展名，不带点号，例如 <c>txt</c>、<c>json</c>。</param>
    /// <returns>临时文件路径。</returns>
    public string TempPath(string ext = "txt")
    {
        return FileOperations.CreateTempPath(ext);
    }

    /// <summary>
    /// 检查路径是否存在，并区分文件与目录。
    /// </summary>
    /// <param name="path">待检查的文件或目录路径。</param>
    /// <returns>描述检查结果的字典。</returns>
    public Dictionary<string, object> Exists(string path)
    {
        return FileOperations.CheckExistsMap(path);
    }

    /// <summary>
    /// 删除指定文件。
    /// </summary>
    /// <param name="path">待删除的文件路径。</param>
    public void Delete(string path)
    {
        FileOperations.DeleteFile(path);
    }

    /// <summary>
    /// 列出目录中的文件。
    /// </summary>
    /// <param name="directory">目标目录路径。</param>
    /// <param name="pattern">文件名匹配模式。</param>
    /// <param name="recursive">是否递归搜索子目录。</param>
    /// <returns>匹配到的文件路径列表。</returns>
    public string[] ListFiles(string directory, string pattern = "*", bool recursive = false)
    {
        return FileOperations.ListFiles(directory, pattern, recursive);
    }

    /// <summary>
    /// 列出目录中的子目录。
    /// </summary>
    /// <param name="directory">目标目录路径。</param>
    /// <param name="pattern">目录名匹配模式。</param>
    /// <param name="recursive">是否递归搜索子目录。</param>
    /// <returns>匹配到的目录路径列表。</returns>
    public string[] ListDirectories(string directory, string pattern = "*", bool recursive = false)
    {
        return FileOperations.ListDirectories(directory, pattern, recursive);
    }

    private static string ReadString(IReadOnlyDictionary<string, object> map, string key)
    {
        if (!map.TryGetValue(key, out var value))
        {
            return default;
        }

        return value?.ToString();
    }

    private static bool ReadBool(IReadOnlyDictionary<string, object> map, string key)
    {
        return map.TryGetValue(key, out var value) && value != null && Convert.ToBoolean(value);
    }
}
