/*
 * Two classes of compile-time constants with no methods or state. Const holds string keys, and
 * each key's value matches its field name. Constants holds fixed numbers, flags and text markers:
 * language codes, toolbar indices, small colour codes, numeric IDs and exact label strings.
 * Because every member is const, each value is copied into the code that uses it at compile time.
 */
namespace DormeVex
{

/// <summary>
/// Every value is the same text as its field name, so Const.Save yields "Save". New entries keep
/// that pattern so the name and the string cannot drift apart.
/// </summary>
public class Const
{
	public const string Path = "Path";
	public const string Device = "Device";
	public const string Page = "Page";
	public const string EditParameter = "EditParameter";
	public const string Name = "Name";
	public const string Description = "Description";
	public const string Value = "Value";
	public const string ParameterData = "ParameterData";
	public const string Error = "Error";
	public const string Interface = "Interface";
	public const string Password = "Password";
	public const string Terminal = "Terminal";
	public const string Monitor = "Monitor";
	public const string Upload = "Upload";
	public const string Download = "Download";
	public const string Parameter = "Parameter";
	public const string Ramp = "Ramp";
	public const string Port = "Port";
	public const string OK = "OK";
	public const string Cancel = "Cancel";
	public const string Language = "Language";
	public const string File = "File";
	public const string Online = "Online";
	public const string Options = "Options";
	public const string Open = "Open";
	public const string New = "New";
	public const string Save = "Save";
	public const string SaveAs = "SaveAs";
	public const string ImportData = "ImportData";
	public const string ChooseVersion = "ChooseVersion";
	public const string Print = "Print";
	public const string Quit = "Quit";
	public const string Unit = "Unit";
	public const string SerPort = "SerPort";
	public const string Version = "Version";
	public const string SerialNo = "SerialNo";
	public const string FileColon = "FileColon";
	public const string OpenWarning = "OpenWarning";
	public const string VersionWarning = "VersionWarning";
	public const string Warning = "Warning";
	public const string Info = "Info";
	public const string Question = "Question";
	public const string CommunicationError = "CommunicationError";
	public const string ReadVersion = "ReadVersion";
	public const string SetParameter = "SetParameter";
	public const string ParamE20 = "ParamE20";
	public const string ParamCx_09 = "ParamCx_09";
	public const string ReadParamList = "ReadParamList";
	public const string WriteFile = "WriteFile";
	public const string ChangingE03 = "ChangingE03";
	public const string ValidColumn = "ValidColumn";
	public const string ResetEnable = "ResetEnable";
	public const string PrintDescription = "PrintDescription";
	public const string DownloadValue = "DownloadValue";
	public const string UploadValue = "UploadValue";
	public const string PortOpen = "PortOpen";
	public const string NewDeviceFound = "NewDeviceFound";
	public const string Connected = "Connected";
	public const string UploadMirror = "UploadMirror";
	public const string DownloadMirror = "DownloadMirror";
	public const string Help = "Help";
	public const string VersionInfo = "VersionInfo";
	public const string Type = "Type";
	public const string VersionDEF = "VersionDEF";
	public const string VersionTXT = "VersionTXT";
	public const string SaveNecessary = "SaveNecessary";
	public const string SaveToolTip = "SaveToolTip";
	public const string OpenToolTip = "OpenToolTip";
	public const string UploadToolTip = "UploadToolTip";
	public const string DownloadToolTip = "DownloadToolTip";
	public const string MonitorToolTip = "MonitorToolTip";
	public const string OsziToolTip = "OsziToolTip";
    public const string EpcErrorToolTip = "EpcErrorToolTip";
	public const string CopyToClipboard = "CopyToClipboard";
	public const string OpModeChanged = "OpModeChanged";
	public const string OverwriteAll = "OverwriteAll";
	public const string MonitorError = "MonitorError";
	public const string SendPassword = "SendPassword";
	/// <summary>
	/// Unlike its neighbours this name is upper case, and so is its value, so a case-sensitive
	/// comparison with "Key" would not match it.
	/// </summary>
	public const string KEY = "KEY";

}


/// <summary>
/// C# copies public const values into callers when they compile, so a changed value here only takes
/// effect in assemblies that are rebuilt.
/// </summary>
public class Constants
{
	public const string REMOVE = "REMOVE";
	public const string INTERNAL = "INTERNAL";
	public const int GRAPHMARGINBOTTOM = 40;
	public const int DIGILALCHANNELHEIGHT = 40;
	public const bool BinaryPlotterFile = true;
	public const int MAXPOINTS = 2000;
	/// <summary>
	/// These group codes are strings, not ints, so they must be compared as text: "100" is not the
	/// integer 100.
	/// </summary>
	public const string GROUP_PARAMETER = "100";
	public const string GROUP_TABLE_PARAMETER = "101";
	public const int LANGUAGE_ENGLISH = 0;
	public const int LANGUAGE_DEUTSCH = 1;
	public const int LANGUAGE_FRENCH = 2;
	/// <summary>
	/// Equals the number of language codes 0, 1 and 2, so adding a language means raising this
	/// count as well.
	/// </summary>
	public const int LANGUAGE_COUNT = 3;
	/// <summary>
	/// -1 lies below every ID declared further down, all of which are zero or greater.
	/// </summary>
	public const int PARAM_ALL = -1;

	public const int COL_DISPLAY = 1;

	/// <summary>
	/// The indices are not contiguous: 2 and 6 to 9 are unused here, and TB_OSZI (10) is declared
	/// after TB_EPCERROR (11).
	/// </summary>
	public const int TB_SAVE = 0;
	public const int TB_OPEN = 1;
	public const int TB_UPLOAD = 3;
	public const int TB_DOWNLOAD = 4;
	public const int TB_MONITOR = 5;
	public const int TB_EPCERROR = 11;
	public const int TB_OSZI = 10;

	/// <summary>
	/// Both strings are 16 characters long, one all 'x' and one all '-'.
	/// </summary>
	public const string VALID_1 = "xxxxxxxxxxxxxxxx";
	public const string VALID_0 = "----------------";
	
	public const string VALID_LEDS_1 = "xxxxxxxxxxxxxxxx";
	/// <summary>
	/// Also 16 characters long, but with 14 'x' followed by two '-', where VALID_LEDS_1 has 'x' in
	/// all 16 positions.
	/// </summary>
	public const string VALID_LEDS_1_OLD = "xxxxxxxxxxxxxx--";

	/// <summary>
	/// Four consecutive codes from 0 to 3.
	/// </summary>
	public const int LEDGray = 0;
	public const int LEDGreen = 1;
	public const int LEDYellow = 2;
	public const int LEDRed = 3;


	/// <summary>
	/// All of these ID values are distinct, so a single switch on an ID can tell them apart.
	/// </summary>
	public const int ID_E00 = 95;	
	public const int ID_E02 = 97;
	public const int ID_E11 = 106;	
	public const int ID_E12 = 107;	
	public const int ID_E20 = 115;
	public const int ID_C1_09 = 50;
	public const int ID_C2_09 = 77;
	public const int ID_C1_26 = 67;
	public const int ID_C2_26 = 94;
	public const int ID_C1_39 = 236;
	public const int ID_C2_39 = 237;
	public const int ID_D1_07 = 7;
	public const int ID_D1_08 = 8;	
	public const int ID_D1_09 = 9;	
	public const int ID_E1_03 = 98;
	public const int ID_E2_03 = 155;
	public const int ID_E1_03_THC = 164;
	public const int ID_E2_03_THC = 165;
	public const int ID_1_E04 = 125;

	/// <summary>
	/// The exact text matters: strE03 has a space after the letter, while strE103 and strE203 have
	/// a digit and a dot.
	/// </summary>
	public const string strE00 = "E 00";
	public const string strE03 = "E 03";
	public const string strE103 = "E1.03";
	public const string strE203 = "E2.03";
	public const string strC109 = "C1.09";
	public const string strC209 = "C2.09";
	public const int MONITOR_FORMAT = 1000;

	public const string OFF = "off";
	public const string ON = "on";

	public const string COLUMNCAPTION = "ColumnCaption";

	/// <summary>
	/// Named aliases for the two boolean values: Get is false and Set is true.
	/// </summary>
	public const bool Get = false;
	public const bool Set = true;

	public const int FilterSize = 150;

	// Monitor Konstanten
	public const string DigitalAxisName = "DigitalAxisName";
	/// <summary>
	/// The range runs from -1 to 1.5, a span of 2.5.
	/// </summary>
	public const double DigitalMin = -1;
	public const double DigitalMax = 1.5;
	
	/// <summary>
	/// Both prefixes end in '=' and differ only in the text before it.
	/// </summary>
	public const string ScaleOszi = "OSZI=";
	public const string ScaleMonitor = "MON=";
}
}
