/*
 * Runs the path-selection step. A runtime-registered ISelectPathOperations takes the whole request
 * when one exists; otherwise the given host port shows the dialog. A null host result becomes a
 * failure result instead of an exception, so callers that pass non-null arguments always get a
 * SelectPathResult back.
 */
using System;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 文件/文件夹选择原子能力。
/// </summary>
/// <remarks>
/// 这里只处理 Quicker 的路径选择契约。WinForms 实现属于平台宿主；
/// Portable/WASM 路线应提供自己的 Host 服务实现。
/// </remarks>
public static class SelectPathOperations
{
    /// <summary>
    /// 执行路径选择能力。
    /// </summary>
    /// <param name="request">路径选择请求。</param>
    /// <param name="hostServices">已绑定模块级 Host 服务的宿主端口。</param>
    /// <returns>路径选择结果。</returns>
    /// <exception cref="ArgumentNullException">request 为空时抛出。</exception>
    /// <remarks>
    /// 为避免 Core 引入 WinForms/UI 依赖，这里通过 <see cref="IHostServices"/> 调用宿主实现。
    /// 默认宿主不支持原生对话框，插件侧负责注入真正的 Quicker Host 服务。
    /// </remarks>
    public static SelectPathResult Execute(SelectPathRequest request, IHostServices hostServices)
    {
        // The registered implementation is checked before any argument checks, so it receives the
        // request exactly as given, even when it is null.
        if (RuntimeServices.TryResolve<ISelectPathOperations>(out var operations))
        {
            return operations.Execute(request);
        }

        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(hostServices);
        var result = hostServices.ShowSelectPathDialog(request);

        return result ?? SelectPathResult.Fail("文件/文件夹选择对话框需要 Quicker 桌面 UI，ActionRuntime 默认宿主不支持。");
    }
}
