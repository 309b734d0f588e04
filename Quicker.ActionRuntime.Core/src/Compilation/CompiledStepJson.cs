using Newtonsoft.Json;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>解析/序列化单步 JSON，供 Roslyn 编译模块使用。</summary>
public static class CompiledStepJson
{
    private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
    {
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Ignore
    };

    /// <summary>将 <see cref="ActionStep"/> 序列化为 JSON。</summary>
    /// <param name="step">待序列化的步骤。</param>
    /// <returns>JSON 字符串。</returns>
    public static string Serialize(ActionStep step)
    {
        return JsonConvert.SerializeObject(step, Settings);
    }

    /// <summary>从 JSON 解析单条步骤。</summary>
    /// <param name="json">步骤 JSON。</param>
    /// <returns>反序列化后的步骤实例。</returns>
    public static ActionStep Parse(string json)
    {
        return JsonConvert.DeserializeObject<ActionStep>(json, Settings)
               ?? throw new System.InvalidOperationException("Failed to deserialize ActionStep JSON.");
    }
}
