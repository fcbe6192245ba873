/*
 * One translated text for one column of one entity row, in one language.
 */
namespace Calrevel.Connect.Localisation
{
    public class EntityLanguageEntry
    {
        public string PrimaryKeyValue { get; set; }
        public string ColumnName { get; set; }
        public string LanguageTag { get; set; }
        public string Text { get; set; }
    }
}
