// Stand-in for the report engine's enumerations (the engine is not part of this library).
namespace JalvoRia.VBReport8.WPF
{
    /// <summary>
    /// エラー番号
    /// </summary>
    public enum ErrorNo
    {
        Success = 0,
        DocumentIsNull,
        DocumentBusy,
        DocumentNotFound,
        ExcelNotInstall,
        Excel2007NotInstalled,
        FileSaveError,
        NoPrinter,
        NoReportData,
        ProcessingInProgress,
        PrintAbort,
        PrintError,
        PrintEnd,
        PrintOver
    }

    /// <summary>
    /// 進捗の種類
    /// </summary>
    public enum ProgressType
    {
        Printing,
        Saving
    }

    /// <summary>
    /// 保存する Excel ファイルのバージョン
    /// </summary>
    public enum ExcelVersion
    {
        Excel2003,
        Excel2007
    }

    /// <summary>
    /// 帳票の Excel ファイル形式 (Xlsx は Excel2007 の別名)
    /// </summary>
    public enum ExcelFileType
    {
        Excel2003_2007,
        Excel2007,
        Xlsx = Excel2007
    }

    /// <summary>
    /// グラフィックス モード
    /// </summary>
    public enum GraphicsMode
    {
        Compatible = 1
    }

    /// <summary>
    /// セルの塗りつぶしパターン
    /// </summary>
    public enum PatternType
    {
        PatternNull = 0,
        PatternColor = 1,
        Pattern2 = 2,
        Pattern3 = 3,
        Pattern4 = 4,
        Pattern17 = 17
    }
}

namespace JalvoRia.VBReport8.Shared
{
    /// <summary>
    /// 線の種類: 下位 4 ビットが破線の種類, 0xf0 が多重線の種類
    /// </summary>
    public enum LineStyle : uint
    {
        DASH = 0x2,
        DOT = 0x3,
        DASH_DOT = 0x4,
        DASH_DOT_DOT = 0x5,
        LONG_DASH = 0x6,
        LONG_DASH_DOT = 0x7,
        LONG_DASH_DOT_DOT = 0x8,
        STANDARD_WAVY = 0x9,
        NODRAW_POINTS = 0xF,
        TRIPLE = 0x20,
        EXT_TRIPLE_RL = 0x30,
        EXT_TRIPLE_LR = 0x40,
        EXT_TRIPLE_LRL = 0x50
    }
}
