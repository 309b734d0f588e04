/*
 * Shared helpers for the host UI step modules: result mapping to outputs and splitting of item
 * text.
 */
using System;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Host;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>宿主 UI 步骤模块的公共结果映射与项切分。</summary>
    internal static class HostUiStepSupport
    {
        /// <summary>
        /// Hands the step and context from the params to OperationStepAdapter.Complete, along with
        /// the caller's fallback error message.
        /// </summary>
        public static StepResult Complete(RuntimeStepParams p, HostUiResult result, string defaultErrorMessage) =>
            OperationStepAdapter.Complete(p.Step, p.Context, result, defaultErrorMessage);

        /// <summary>
        /// "x\r\n|y" yields ["x","y"]. The empty pieces between separators and whitespace-only
        /// pieces are dropped, and an empty input gives an empty list.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<string> SplitItems(string itemsText) =>
            itemsText.Split(['\r', '\n', '|', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }
}
