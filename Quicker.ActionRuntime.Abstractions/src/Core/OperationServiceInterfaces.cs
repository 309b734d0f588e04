/*
 * Service interfaces of the core operations. A host registers an implementation in the runtime
 * services; a static operations facade in Core that looks there then hands the whole request to it
 * instead of running its built-in path. The *Service classes in Core implement them over those
 * built-in paths.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 字典操作服务。
/// </summary>
public interface IDictOperations
{
    DictOperationKind ParseOperation(string operationKey);

    DictOperationResult Execute(DictOperationRequest request);
}

/// <summary>
/// 列表操作服务。
/// </summary>
public interface IListOperations
{
    ListOperationKind ParseOperation(string operationKey);

    ListOperationResult Execute(ListOperationRequest request);
}

/// <summary>
/// 哈希与 HMAC 服务。
/// </summary>
public interface IEncOperations
{
    EncResult Hash(EncHashRequest request);

    EncResult Hmac(EncHmacRequest request);
}

/// <summary>
/// HTTP 请求服务。logWarning 接收请求过程中的警告文本。
/// </summary>
public interface IHttpOperations
{
    HttpResponseResult Execute(HttpRequestOptions options, Action<string>? logWarning = null);

    Task<HttpResponseResult> ExecuteAsync(HttpRequestOptions options, Action<string>? logWarning = null);
}

/// <summary>
/// JSON 提取服务。
/// </summary>
public interface IJsonOperations
{
    object Extract(JsonExtractRequest request);

    Dictionary<string, object> ExtractMany(JsonExtractManyRequest request);

    /// <summary>
    /// 把 JSON 节点转换为运行时值。
    /// </summary>
    object ConvertToken(object token);
}

/// <summary>
/// 数字计算服务。
/// </summary>
public interface INumOperations
{
    object Compute(NumComputeRequest request);

    object Eval(NumEvalRequest request);

    string FormatNumber(NumFormatRequest request);

    object RoundNumber(NumRoundRequest request);
}

/// <summary>
/// 运行程序服务。
/// </summary>
public interface IRunOperations
{
    RunResult Execute(RunRequest request);
}

/// <summary>
/// 运行控制服务（延时）。
/// </summary>
public interface IRuntimeControlOperations
{
    void Delay(RuntimeDelayRequest request);
}

/// <summary>
/// 字符串处理服务。
/// </summary>
public interface IStringProcessOperations
{
    string Process(StringProcessRequest request);
}

/// <summary>
/// GUID 与随机数服务。
/// </summary>
public interface ISysOperations
{
    string NewGuid(NewGuidRequest request);

    object Random(RandomNumberRequest request);
}

/// <summary>
/// 文本拆分、合并与格式化服务。
/// </summary>
public interface ITextOperations
{
    IList<string> Split(TextSplitRequest request);

    string Join(TextJoinRequest request);

    string Format(TextFormatRequest request);
}

/// <summary>
/// 正则匹配服务。
/// </summary>
public interface ITextRegexOperations
{
    IList<string> MatchValues(TextRegexMatchRequest request);

    IList<string> FirstMatchGroups(TextRegexMatchRequest request);

    Dictionary<string, object> AllMatchGroups(TextRegexMatchRequest request);

    Dictionary<string, object> BuildMatchResult(IList<string> values);
}

/// <summary>
/// 文本替换服务。
/// </summary>
public interface ITextReplaceOperations
{
    string ReplaceSingle(TextReplaceSingleRequest request);

    string ReplaceBatch(TextReplaceBatchRequest request);
}

/// <summary>
/// 时间服务。
/// </summary>
public interface ITimeOperations
{
    DateTime Now(TimeNowRequest request);

    string Format(TimeFormatRequest request);

    DateTime Parse(TimeParseRequest request);

    DateTime Add(TimeAddRequest request);

    double DiffSeconds(TimeDiffRequest request);

    string DiffFormatted(TimeDiffRequest request);

    DateTime CoerceDateTime(TimeCoerceRequest request);
}

/// <summary>
/// 界面交互服务：消息框、粘贴文本、输入框、通知。
/// </summary>
public interface IUiOperations
{
    Dictionary<string, object> ShowMessageBox(ShowMessageBoxRequest request);

    void PasteText(PasteTextRequest request);

    string Prompt(PromptRequest request);

    void Notify(NotifyRequest request);
}

/// <summary>
/// 文件操作服务。
/// </summary>
public interface IFileOperations
{
    FileOperationResult Execute(FileOperationRequest request);
}

/// <summary>
/// 依赖包检查服务。
/// </summary>
public interface IDependencyCheckOperations
{
    DependencyCheckResult Execute(DependencyCheckRequest request);
}

/// <summary>
/// 获取资源管理器选中文件的服务。
/// </summary>
public interface IGetSelectedFilesOperations
{
    GetSelectedFilesResult Execute(GetSelectedFilesRequest request);
}

/// <summary>
/// 打开网址服务。
/// </summary>
public interface IOpenUrlOperations
{
    OpenUrlResult Execute(OpenUrlRequest request);
}

/// <summary>
/// 选择文件/文件夹服务。
/// </summary>
public interface ISelectPathOperations
{
    SelectPathResult Execute(SelectPathRequest request);
}

/// <summary>
/// 状态存储服务。
/// </summary>
public interface IStateStorageOperations
{
    StateStorageResult Execute(StateStorageRequest request);
}

/// <summary>
/// 状态存储后端，按作用域与键读写值。
/// </summary>
public interface IStateStorageBackend
{
    object? Load(string scope, string key);

    void Save(string scope, string key, object? value);

    void Remove(string scope, string key);

    /// <summary>
    /// 清空一个作用域内的全部值。
    /// </summary>
    void Clear(string scope);
}
