/*
 * Message boxes, pasting text, prompts and notifications for step modules, services and scripts,
 * all carried out through the IHostServices passed as the first argument. Each convenience
 * overload only packs its arguments into a request; the request overloads map it onto the twin
 * option types of UiReader (ctx.Ui, used by the compiled path), so both paths parse buttons, icons
 * and notification types and trim notification lines the same way. Like the other facades whose
 * Services adapter forwards without ExecuteWithoutResolve, it does not ask RuntimeServices first:
 * UiOperationsService calls straight back into these members.
 */
using System;
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Operations.Ui;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 界面交互门面：消息框、粘贴文本、输入框与泡泡通知，均经由宿主服务完成。
/// </summary>
public static class UiOperations
{
    /// <summary>
    /// 显示消息框。
    /// </summary>
    /// <param name="hostServices">宿主服务。</param>
    /// <param name="message">消息文本。</param>
    /// <param name="options">消息框选项。</param>
    /// <returns>含 "result"（按钮名）与 "okOrYes"（bool）的字典。</returns>
    public static Dictionary<string, object?> ShowMessageBox(IHostServices hostServices, string message, UiMessageBoxOptions? options = null)
    {
        return ShowMessageBox(hostServices, new ShowMessageBoxRequest { Message = message, Options = options });
    }

    /// <summary>
    /// 显示消息框。
    /// </summary>
    /// <param name="hostServices">宿主服务。</param>
    /// <param name="request">消息框请求。</param>
    /// <returns>含 "result"（按钮名）与 "okOrYes"（bool）的字典。</returns>
    public static Dictionary<string, object?> ShowMessageBox(IHostServices hostServices, ShowMessageBoxRequest request)
    {
        ArgumentNullException.ThrowIfNull(hostServices);
        var options = request.Options ?? new UiMessageBoxOptions();
        var result = new UiReader(hostServices).MessageBox(new MessageBoxOptions
        {
            Message = request.Message ?? string.Empty,
            Title = options.Title,
            Buttons = options.Buttons,
            Icon = options.Icon
        });
        return new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["result"] = result.Result,
            ["okOrYes"] = result.OkOrYes
        };
    }

    /// <summary>
    /// 将文本发送到当前窗口。
    /// </summary>
    /// <param name="hostServices">宿主服务。</param>
    /// <param name="content">文本内容。</param>
    /// <param name="options">粘贴选项。</param>
    public static void PasteText(IHostServices hostServices, string content, PasteTextOptions? options = null)
    {
        PasteText(hostServices, new PasteTextRequest { Content = content, Options = options });
    }

    /// <summary>
    /// 将文本发送到当前窗口；Method 为 sendKeysDirect（或 input）时逐字输入，否则经剪贴板粘贴。
    /// </summary>
    /// <param name="hostServices">宿主服务。</param>
    /// <param name="request">粘贴请求。</param>
    public static void PasteText(IHostServices hostServices, PasteTextRequest request)
    {
        ArgumentNullException.ThrowIfNull(hostServices);
        var options = request.Options ?? new PasteTextOptions();
        new UiReader(hostServices).OutputText(new TextOutputOptions
        {
            Content = request.Content ?? string.Empty,
            UseCopyPaste = options.Method?.ToLowerInvariant() is not ("sendkeysdirect" or "input"),
            AppendReturn = options.AppendReturn,
            DelayBeforePasteMs = options.DelayBeforePasteMs,
            DelayAfterPasteMs = options.DelayAfterPasteMs,
            DelayBetweenCharMs = options.DelayBetweenCharMs,
            HideInHistory = options.HideInHistory
        });
    }

    /// <summary>
    /// 显示输入框并返回用户输入。
    /// </summary>
    /// <param name="hostServices">宿主服务。</param>
    /// <param name="message">提示消息。</param>
    /// <param name="options">输入框选项。</param>
    /// <returns>用户输入；取消时为 null。</returns>
    public static string? Prompt(IHostServices hostServices, string message, PromptOptions? options = null)
    {
        return Prompt(hostServices, new PromptRequest { Message = message, Options = options });
    }

    /// <summary>
    /// 显示输入框并返回用户输入；消息为空时使用选项中的 Prompt 文字。
    /// </summary>
    /// <param name="hostServices">宿主服务。</param>
    /// <param name="request">输入框请求。</param>
    /// <returns>用户输入；取消时为 null。</returns>
    public static string? Prompt(IHostServices hostServices, PromptRequest request)
    {
        ArgumentNullException.ThrowIfNull(hostServices);
        var options = request.Options ?? new PromptOptions();
        var message = string.IsNullOrEmpty(request.Message) ? options.Prompt ?? string.Empty : request.Message;
        return hostServices.PromptText(message, options.DefaultValue, options.Title);
    }

    /// <summary>
    /// 显示泡泡通知。
    /// </summary>
    /// <param name="hostServices">宿主服务。</param>
    /// <param name="message">通知文本。</param>
    /// <param name="options">通知选项，可为 null。</param>
    public static void Notify(IHostServices hostServices, string message, NotifyOptions? options)
    {
        Notify(hostServices, new NotifyRequest { Message = message, Options = options });
    }

    /// <summary>
    /// 显示泡泡通知；MaxLines 大于 0 时只保留前 MaxLines 行（由 UiReader 处理）。
    /// </summary>
    /// <param name="hostServices">宿主服务。</param>
    /// <param name="request">通知请求。</param>
    public static void Notify(IHostServices hostServices, NotifyRequest request)
    {
        ArgumentNullException.ThrowIfNull(hostServices);
        var options = request.Options ?? new NotifyOptions();
        new UiReader(hostServices).Notify(new NotificationOptions
        {
            Message = request.Message ?? string.Empty,
            Type = options.Type,
            Style = options.Style,
            MaxLines = options.MaxLines,
            ClickAction = options.ClickAction
        });
    }
}
