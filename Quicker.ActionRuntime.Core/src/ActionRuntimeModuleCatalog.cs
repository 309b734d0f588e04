/*
 * Supplies the built-in step modules in two forms. CreateDefaultRegistry and BuildDefault both
 * start from ModuleRegistryBuilder.CreateWithCore(). The first returns only the finished registry,
 * which the ActionRuntime default constructor and DefaultModuleRegistry use. The second returns
 * the build result, which per its summary carries the conflict report for startup self-checks.
 * GetDefaultModules is separate from both builders: it creates one new instance of every built-in
 * module type on each call. It covers flow control, text, files, network, system dialogs and data
 * steps, and returns them as a plain list.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Core.Modules;
using Quicker.ActionRuntime.Core.Modules.Compute;
using Quicker.ActionRuntime.Core.Modules.Crypto;
using Quicker.ActionRuntime.Core.Modules.Dict;
using Quicker.ActionRuntime.Core.Modules.Expr;
using Quicker.ActionRuntime.Core.Modules.File;
using Quicker.ActionRuntime.Core.Modules.Flow;
using Quicker.ActionRuntime.Core.Modules.List;
using Quicker.ActionRuntime.Core.Modules.Network;
using Quicker.ActionRuntime.Core.Modules.Sys;
using Quicker.ActionRuntime.Core.Modules.Text;

namespace Quicker.ActionRuntime.Core;

/// <summary>
/// 内置步骤模块目录。
/// </summary>
public static class ActionRuntimeModuleCatalog
{
    /// <summary>
    /// 获取默认的零反射模块注册器（自动模式：编译器 + 解释器共用同一解析来源）。
    /// </summary>
    public static ModuleRegistry CreateDefaultRegistry()
    {
        // A fresh builder is created on every call, so each caller gets its own registry instance
        // instead of a shared one.
        return ModuleRegistryBuilder.CreateWithCore().BuildRegistry();
    }

    /// <summary>
    /// 构建默认注册器并返回冲突报告（启动自检用，避免运行时静默覆盖）。
    /// </summary>
    public static ModuleRegistryBuildResult BuildDefault()
    {
        // The same builder chain as CreateDefaultRegistry, but Build keeps the result object so
        // that key collisions can be inspected instead of being lost.
        return ModuleRegistryBuilder.CreateWithCore().Build();
    }

    /// <summary>
    /// 获取默认的尽力执行模块集合。
    /// </summary>
    public static IReadOnlyList<IStepModule> GetDefaultModules()
    {
        // A new list with new module objects is returned on every call, so callers that change or
        // hold on to instances do not affect one another.
        return
        [
            new CommentStepModule(),
            new WaitTimeStepModule(),
            new StopActionStepModule(),
            new BreakStepModule(),
            new ContinueStepModule(),
            new IfStepModule(),
            new SimpleIfStepModule(),
            new RepeatStepModule(),
            new EachStepModule(),
            new GroupStepModule(),
            new SubProgramStepModule(),
            new AssignValueStepModule(),
            new ComputeStepModule(),
            new EvalExpressionStepModule(),
            new SplitStringStepModule(),
            new StringReplaceStepModule(),
            new JoinListStepModule(),
            new FormatStringStepModule(),
            new RegexExtractStepModule(),
            new ReadFileStepModule(),
            new WriteTextFileStepModule(),
            new CheckPathExistsStepModule(),
            new GenerateTempFileStepModule(),
            new FileOperationStepModule(),
            new HttpStepModule(),
            new JsonExtractStepModule(),
            new OutputTextStepModule(),
            new NotifyStepModule(),
            new MessageBoxStepModule(),
            new NewGuidStepModule(),
            new RandomNumStepModule(),
            new UserInputStepModule(),
            new GetSysInfoStepModule(),
            new GetActionInfoStepModule(),
            new RunStepModule(),
            new EncStepModule(),
            new StringProcessStepModule(),
            new GetCurrentTimeStepModule(),
            new ComputeTimeStepModule(),
            new NumberProcessStepModule(),
            new DictOperationStepModule(),
            new ListOperationStepModule(),
            new OpenUrlStepModule(),
            new PathExtractionStepModule(),
            new TextCounterStepModule(),
            new CharInfoStepModule(),
            new StrCompareStepModule(),
            new NumCompareStepModule(),
            new ZipStepModule(),
            new SelectFileStepModule(),
            new SelectFolderStepModule(),
            new FormStepModule(),
            new StateStorageStepModule(),
            new DependencyCheckStepModule(),
            new ColorStepModule(),
            new GetSelectedFilesStepModule(),
            new ShowTextStepModule(),
            new ShowMenuStepModule(),
            new ShowWaitWindowStepModule(),
            new SelectStepModule(),
            new TextSelectToolsStepModule(),
            new GetSelectedTextStepModule(),
            new InputScriptStepModule(),
            new ReportProgressStepModule(),
            new ManageListStepModule()
        ];
    }
}
