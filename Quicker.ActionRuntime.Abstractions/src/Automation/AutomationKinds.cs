/*
 * Operation kinds of the desktop automation steps. The requests in this folder carry one of them;
 * each kind ends with Unsupported for a type text that no operation matches.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 应用控制种类（浏览器与设计软件）。
/// </summary>
public enum AppControlKind
{
    Chrome,
    AutoCad,
    AdobeSofts,
    Rhino,
    Unsupported
}

/// <summary>
/// 音频控制种类。
/// </summary>
public enum AudioControlKind
{
    GetVolume,
    SetVolume,
    Mute,
    Unmute,
    ToggleMute,
    Unsupported
}

/// <summary>
/// IME 控制种类。
/// </summary>
public enum ImeControlKind
{
    GetCurrent,
    SwitchTo,
    Unsupported
}

/// <summary>
/// 键盘输入种类。
/// </summary>
public enum KeyInputKind
{
    /// <summary>
    /// 通过剪贴板粘贴 Text。
    /// </summary>
    PasteText,

    /// <summary>
    /// 按下 Keys。
    /// </summary>
    SendKeys,

    Unsupported
}

/// <summary>
/// 按键状态操作种类。
/// </summary>
public enum KeyOperationKind
{
    KeyDown,
    KeyUp,
    KeyPress,
    IsKeyDown,
    Unsupported
}

/// <summary>
/// 鼠标操作种类。
/// </summary>
public enum MouseOperationKind
{
    Move,
    Click,
    DoubleClick,
    Down,
    Up,
    Drag,
    Wheel,
    GetPosition,
    Unsupported
}

/// <summary>
/// Shell 操作种类。
/// </summary>
public enum ShellOperationKind
{
    GetSpecialFolder,
    EmptyRecycleBin,
    ShowDesktop,
    Unsupported
}

/// <summary>
/// 系统信息种类。
/// </summary>
public enum SystemInfoKind
{
    EnvironmentVariable,
    OsVersion,
    MachineName,
    UserName,
    Unsupported
}

/// <summary>
/// UI Automation 操作种类。
/// </summary>
public enum UiaOperationKind
{
    FindAll,
    GetValue,
    SetValue,
    Click,
    Focus,
    Unsupported
}

/// <summary>
/// Windows 服务操作种类。
/// </summary>
public enum WinServiceOperationKind
{
    GetStatus,
    Start,
    Stop,
    Restart,
    Unsupported
}
