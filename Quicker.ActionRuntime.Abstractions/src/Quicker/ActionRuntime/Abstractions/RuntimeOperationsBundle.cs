/*
 * Collects services into one container through chained Register calls, and a later registration of
 * the same type replaces the earlier one. ToContainer hands out that same container, not a copy,
 * so later registrations remain visible to whoever holds it.
 */
using Quicker.ActionRuntime.Abstractions.Operations;

namespace Quicker.ActionRuntime.Abstractions;

/// <summary>
/// 运行引擎打包好的操作集合。上层宿主（Quicker 运行器 / XAction 实跑主项 / 库项目）
/// 通过这个模型告诉运行引擎 host 端能调用的强类型服务。
/// 每个 <see cref="Quicker.ActionRuntime.Abstractions.Models.ActionStep"/> 可以声明
/// 一个 <c>OperationName</c>，由
/// runtime 在执行前解析、设置默认值，然后把上下文交给对应的强类型服务。
/// </summary>
public sealed class RuntimeOperationsBundle
{
    private readonly RuntimeServiceContainer _container = new();

    /// <summary>Registers or replaces a service by its public interface type.</summary>
    public RuntimeOperationsBundle Register<T>(T instance) where T : class
    {
        _container.Register(instance);
        return this;
    }

    public RuntimeServiceContainer ToContainer() => _container;
}
