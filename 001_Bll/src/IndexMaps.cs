/// <summary>
/// Holds three internal static string-to-int dictionaries. Nothing assigns them here, so each stays
/// null until set elsewhere.
/// </summary>
internal class IndexMaps
{
    internal static System.Collections.Generic.Dictionary<string, int> FirstIndexMap;

    internal static System.Collections.Generic.Dictionary<string, int> SecondIndexMap;

    internal static System.Collections.Generic.Dictionary<string, int> ThirdIndexMap;
}
