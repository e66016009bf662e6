/// <summary>
/// This static class defines all the keys us to be sued in Localization string tables.
/// USAGE:
/// 1. Open the string table collection to edit.
/// 2. In the Smart Strings tab of the editor window, add your parameter by typing it's name here surrounded by curly brackets. Ex. {MY_PARAM}
/// 3. Define your param and its corresponding value when accessing the string. E.g.
/// GameObject myObj;
/// ....
/// LocalizedString locString = LocalizationSettings.StringDatabase.CreateSmartString("MyLocTable", "MY_ACTION_TAKEN").WithArguments(<GET YOUR ARGUMENTS HERE WITH LocParamKeys.ParamName>));
/// </summary>
public static class LocParamKeys
{
    public static string THORN_INTENSITY = "THORN_INTENSITY";
    public static string THORN_DAMAGE = "THORN_DAMAGE";
    public static string BUFF_AMOUNT = "BUFF_AMOUNT";
    public static string MULTIBALL_LEVEL = "MULTIBALL_LEVEL";
    /// <summary>
    /// The key text here is shorter than the field name, so tables use MEM_DMG.
    /// </summary>
    public static string MEMORB_DAMAGE = "MEM_DMG";
    public static string MEMORB_DAMAGE_TOTAL = "MEM_DMG_TOTAL";
    public static string MULTIHIT_LEVEL = "MULTIHIT_LEVEL";
    public static string SHUFFLE_HITS = "SHUFFLE_HITS";
}
