/*
 * Loads one XAML ResourceDictionary per language (<culture>.xaml) and merges the chosen one into
 * the application resources in place of the previous one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;

namespace Lorvalor.Client.Module.WpfLocalization
{
    public class Helper
    {
        public static Helper Instance { get; } = new Helper();

        private readonly Dictionary<string, ResourceDictionary> _dictionaries = new Dictionary<string, ResourceDictionary>();
        private ResourceDictionary _merged;
        private Language _currentLanguage;

        private Helper() { }

        public event EventHandler LanguageChanged;

        public List<Language> LanguageList { get; } = new List<Language>();

        public string CurrentCultureId { get; private set; } = "cs-CZ";

        public Language CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                _currentLanguage = value;
                if (value == null) return;
                var resources = Application.Current?.Resources;
                if (resources != null && _dictionaries.TryGetValue(value.CultureId, out var dictionary))
                {
                    if (_merged != null) resources.MergedDictionaries.Remove(_merged);
                    resources.MergedDictionaries.Add(dictionary);
                    _merged = dictionary;
                }
                CurrentCultureId = value.CultureId;
                LanguageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void LoadLocalLanguages(string folder, ILogger logger)
        {
            LanguageList.Clear();
            _dictionaries.Clear();
            try
            {
                Directory.CreateDirectory(folder);
                foreach (var file in Directory.GetFiles(folder, "*.xaml"))
                {
                    try
                    {
                        var culture = CultureInfo.GetCultureInfo(Path.GetFileNameWithoutExtension(file));
                        using (var stream = File.OpenRead(file))
                            _dictionaries[culture.Name] = (ResourceDictionary)XamlReader.Load(stream);
                        LanguageList.Add(new Language { CultureId = culture.Name, CultureName = culture.NativeName });
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(this, ex, "Unable to load language file " + file);
                    }
                }
            }
            catch (Exception ex)
            {
                logger?.Error(this, ex, "Unable to load languages from " + folder);
            }
        }
    }
}
