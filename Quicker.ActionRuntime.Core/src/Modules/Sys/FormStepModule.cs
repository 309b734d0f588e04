/*
 * Copies variables submitted through the host form into the runtime context. ExecuteInternal
 * checks the operation input, resolves the form operations service from RuntimeServices and reads
 * the step's formDef. ApplySubmittedVariables then writes the values. Without formDef it writes
 * every submitted entry; with formDef it writes only the listed fields and falls back to their
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Host;
using Quicker.ActionRuntime.Core.Operations;

// ReSharper disable InconsistentNaming
namespace Quicker.ActionRuntime.Core.Modules.Sys
{
    /// <summary>
    /// 表单。仅支持 <c>operation=variables</c>：从宿主表单服务读取已提交的变量并写入上下文；
    /// 有 <c>formDef</c> 时只写入其中定义的字段，未提交的字段使用默认值。
    /// </summary>
    public sealed class FormStepModule : RuntimeAttributeStepModule<FormStepModule.Params>
    {
        public const string StepKey = "sys:form";

        public override string StepRunnerKey => StepKey;

        protected override StepResult ExecuteInternal(Params p)
        {
            // A missing operation input defaults to "variables", and the check ignores case, so
            // "Variables" is also accepted.
            var operation = StepParamReader.ReadInputString(p.Context, p.Step, "operation") ?? "variables";
            if (!operation.Equals("variables", StringComparison.OrdinalIgnoreCase))
            {
                return StepResult.Failed(
                    "ActionRuntime mock supports sys:form operation=variables only (got " + operation + ").",
                    ActionStopFlag.InvalidParameter);
            }

            // If no form operations service is registered, the step returns a failed result with
            // InvalidParameter instead of throwing, and writes no variables.
            if (!RuntimeServices.TryResolve<IFormMockOperations>(out var formOperations))
            {
                return StepResult.Failed(
                    "sys:form requires Quicker desktop or a mock profile with host.formVariables.",
                    ActionStopFlag.InvalidParameter);
            }

            var formDef = StepParamReader.ReadInputString(p.Context, p.Step, "formDef");
            ApplySubmittedVariables(p.Context, formDef, formOperations.GetSubmittedVariables());
            return StepResult.Success;
        }

        /// <summary>
        /// Example: submitted {a:1, b:2} and fields [{FieldKey:"a"}, {FieldKey:"c",
        /// DefaultValue:"x"}] set a=1 and c="x". Variable b is not written because formDef does not
        /// list it.
        /// </summary>
        private static void ApplySubmittedVariables(IRuntimeContext context, string formDefJson, IReadOnlyDictionary<string, object> submitted)
        {
            // A null, empty or whitespace-only formDef counts as absent, so every submitted pair
            // is copied unfiltered.
            if (string.IsNullOrWhiteSpace(formDefJson))
            {
                foreach (var (name, value) in submitted)
                {
                    context.SetVar(name, value);
                }

                return;
            }

            try
            {
                using var document = JsonDocument.Parse(formDefJson);
                // A formDef without a "fields" property writes nothing at all, not even the
                // submitted values.
                if (!document.RootElement.TryGetProperty("fields", out var fields))
                {
                    return;
                }

                // EnumerateArray and GetString throw InvalidOperationException when fields is not
                // an array or FieldKey is not a string. The JsonException handler does not convert
                // these.
                foreach (var field in fields.EnumerateArray())
                {
                    if (!field.TryGetProperty("FieldKey", out var fieldKeyElement))
                    {
                        continue;
                    }

                    var fieldKey = fieldKeyElement.GetString();
                    if (string.IsNullOrWhiteSpace(fieldKey))
                    {
                        continue;
                    }

                    // A submitted null is treated as not submitted. A field with neither a value
                    // nor a DefaultValue is skipped, so the context keeps whatever that variable
                    // already held.
                    if (submitted.TryGetValue(fieldKey, out var value) && value != null)
                    {
                        context.SetVar(fieldKey, value);
                    }
                    else if (field.TryGetProperty("DefaultValue", out var defaultValue))
                    {
                        // The default is stored as text: the JSON number 5 becomes "5", and the
                        // string "abc" becomes "abc".
                        context.SetVar(fieldKey, defaultValue.ToString());
                    }
                }
            }
            catch (JsonException ex)
            {
                // A parse error is wrapped with the original as inner exception, so it escapes
                // ExecuteInternal as an exception rather than as a failed StepResult.
                throw new InvalidOperationException("Invalid formDef JSON: " + ex.Message, ex);
            }
        }

        public sealed class Params : RuntimeStepParams
        {
            public Params(ActionStep step, IRuntimeContext context) : base(step, context)
            {
            }
        }
    }
}
