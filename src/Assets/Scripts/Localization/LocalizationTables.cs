/*
 * Name of the string table that holds user interface text.
 */
namespace Assets.Scripts.Localization
{
    public static class LocalizationTables
    {
        public const string UserInterface = "UserInterface";
    }
}
