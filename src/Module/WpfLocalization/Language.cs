namespace Lorvalor.Client.Module.WpfLocalization
{
    public class Language
    {
        public string CultureId { get; set; }
        public string CultureName { get; set; }
    }
}
