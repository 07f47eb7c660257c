/*
 * Table records for languages and for string values stored per key and language id.
 */
namespace SquidShared
{
    public class Language : ISquidTable<Language>
    {
        public string Name;
    }
    public class LocalizedString : ISquidTable<LocalizedString>
    {
        public string Key;
        public int LanguageId;
        public string Value;
    }
}
