namespace Quicker.ActionRuntime.Integration;

/// <summary>闭环目标迁移类型 + 显式不迁移列表。</summary>
public static class StepMigrationCatalog
{
    /// <summary>显式标注「不迁移」的迁移类型（自绘 UI / 桌面自动化等）。</summary>
    public static readonly System.Collections.Generic.IReadOnlySet<string> DeliberatelyExcluded =
        new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            "sys:quickeroperations",
            "sys:runAction",
            "sys:getQuickerInfo",
            "sys:customwindow",
            "sys:custompanel",
            "sys:webview2",
            "sys:excelObjects",
            "sys:officehelper",
            "sys:record",
            "sys:playRecords",
            "sys:pythonscript",
            "sys:everythingsearch",
        };

    /// <summary>期望可迁移的步骤迁移类型全集。</summary>
    public static readonly System.Collections.Generic.IReadOnlyList<string> ExpectedMigratableKeys =
    [
        // control
        "sys:comment", "sys:delay", "sys:stop", "sys:break", "sys:continue",
        "sys:if", "sys:simpleIf", "sys:repeat", "sys:each", "sys:group", "sys:subprogram",
        // dataprocess
        "sys:assign", "sys:compute", "sys:evalexpression", "sys:splitString", "sys:strReplace",
        "sys:joinList", "sys:formatString", "sys:regexExtract", "sys:jsonExtract", "sys:stringProcess",
        // filesystem
        "sys:readFile", "sys:WriteTextFile", "sys:checkPathExists", "sys:GenTempFilePath",
        "sys:fileOperation", "sys:http", "sys:enc",
        // system
        "sys:getCurrentTime", "sys:computeTime", "sys:numberprocess", "sys:newGuid", "sys:randomNum",
        "sys:outputText", "sys:notify", "sys:MsgBox", "sys:userInput", "sys:listOperations",
        "sys:dictOperations", "sys:run",
        // exploration
        "sys:getClipboardText", "sys:writeClipboard", "sys:openUrl", "sys:pathExtraction",
        "sys:textCounter", "sys:charInfo", "sys:strCompare", "sys:numCompare", "sys:zip",
        // interaction
        "sys:selectFile", "sys:selectFolder", "sys:form", "sys:getExplorerPath", "sys:stateStorage",
        "sys:dependencycheck", "sys:color", "sys:getSelectedFiles", "sys:getClipboardImage",
        "sys:getClipboardFiles", "sys:fileToClipboard", "sys:waitClipboardChange", "sys:showText",
        "sys:showmenu", "sys:showWaitWin", "sys:select", "sys:textSelectTools", "sys:getSelectedText",
        "sys:inputScript", "sys:reportProgress", "sys:manageList",
        // data
        "sys:dboperation", "sys:excelreadwrite", "sys:excelRange", "sys:tableoperation", "sys:htmlExtract",
        // image
        "sys:screenCapture", "sys:screenCapturePro", "sys:createQrCode", "sys:readQrCode", "sys:imageinfo",
        "sys:imgToBase64", "sys:WriteImageFile", "sys:imgProcess", "sys:searchBmp", "sys:longScreenshot",
        "sys:showImage", "sys:pinImage", "sys:whiteboard", "sys:tempImgBed",
        // uiInput
        "sys:sendKeys", "sys:keyInput", "sys:keyoperation", "sys:mouse", "sys:waitKeyboard",
        // window
        "sys:windowOperations", "sys:getWindowTitle", "sys:activateProcessMainWindow",
        "sys:restoreActiveWindow", "sys:checkProcessExists", "sys:getActiveProcessInfo", "sys:SelectFileInExplorer",
        // automation
        "sys:fileSystemWatch", "sys:uiautomation", "sys:flaUi", "sys:flauiautomation", "sys:chromecontrol",
        "sys:getChromeUrl", "sys:autocadcontrol", "sys:adobesoftscontrol", "sys:rhinocontrol",
        // network
        "sys:shelloperation", "sys:sendMessage", "sys:imeControl", "sys:winservice", "sys:getSystemInfo",
        "sys:getSysInfo", "sys:getActionInfo", "sys:getFolderPath", "sys:audioControl", "sys:playSound",
        "sys:recordSound", "sys:download", "sys:smtp", "sys:websocket", "sys:httpserver", "sys:translation",
        "sys:tempcloudstore", "sys:clouddata", "sys:cloudObjectOperation", "sys:cloud_oss", "sys:ai",
        "sys:basic-ocr", "sys:mathocr",
        // scripting
        "sys:runScript", "sys:csscript", "sys:jsscript",
    ];
}
