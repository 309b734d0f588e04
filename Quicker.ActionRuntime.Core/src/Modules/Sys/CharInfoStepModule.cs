/*
 * Looks up Unicode code and pinyin details for the char input through CharInfoOperations, then
 * passes the result to Complete with a fixed failure message.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class CharInfoStepModule : RuntimeOperationStepModule<CharInfoStepModule.Params>
{
    public const string StepKey = "sys:charInfo";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // Each of the six flags is true only when OutputParams holds the key of the same name. For
        // example, a step that declares only "unicodeHex" sets IncludeUnicodeHex and leaves the
        // rest false. The char input is passed as read and may be null.
        var result = CharInfoOperations.Execute(new CharInfoRequest
        {
            Char = StepParamReader.ReadInputString(p.Context, p.Step, "char"),
            IncludeUnicodeNum = p.Step.OutputParams.ContainsKey("unicodeNum"),
            IncludeUnicodeHex = p.Step.OutputParams.ContainsKey("unicodeHex"),
            IncludePinyin = p.Step.OutputParams.ContainsKey("pinyin"),
            IncludePinyinFirstChar = p.Step.OutputParams.ContainsKey("pinyinFirstChar"),
            IncludePinyinAll = p.Step.OutputParams.ContainsKey("pinyinAll"),
            IncludePinyinFirstCharAll = p.Step.OutputParams.ContainsKey("pinyinFirstCharAll")
        });
        return Complete(p, result, "字符信息获取失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
