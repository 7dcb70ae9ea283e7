/// <summary>
/// Holds the Fody and RealmWeaver version strings as constants.
/// </summary>
internal class ProcessedByFody
{
    internal const string FodyVersion = "2.0.7";
    internal const string RealmWeaver = "1.2.1.0";
}
