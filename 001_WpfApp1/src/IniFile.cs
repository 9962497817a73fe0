namespace Ini { public class IniFile { } }
