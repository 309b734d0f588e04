using System;
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Scripting;

/// <summary>
/// RE C# 脚本引擎（<c>Scripting.cs</c> C02_7 / C03_1）的执行参数来源：
/// <code>
/// e.ScriptEngineInfo.LowPrivilege   // bool
/// e.ScriptEngineInfo.ReferencePath  // List&lt;string&gt;
/// e.ActionParam.Value               // string?，绑到脚本入口方法形参
/// DI.StartupPath                    // 运行目录，默认引用会基于它解析
/// </code>
/// 该类型只承载这些输入字段，具体的编译/执行实现留给宿主注入。
/// </summary>
public sealed class CsScriptExecutionOptions
{
    /// <summary>对应 <c>ScriptEngineInfo.LowPrivilege</c>；true 时会话里跳过 <c>OperatingSystem</c>。</summary>
    public bool LowPrivilege { get; init; }

    /// <summary>对应 <c>ScriptEngineInfo.ReferencePath</c>，与运行目录默认引用合并得到最终引用列表。</summary>
    public IReadOnlyList<string> ReferencePaths { get; init; } = Array.Empty<string>();

    /// <summary>对应 <c>e.ActionParam.Value</c>，绑定到入口方法第一个字符串形参。</summary>
    public string? ParamValue { get; init; }
}
