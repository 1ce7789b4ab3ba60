using System;
using System.IO;
using System.Windows;

namespace GUI
{
    /// <summary>
    /// Gives the windows the texts of the language chosen in the settings
    /// </summary>
    public sealed class LanguageManager
    {
        private static readonly LanguageManager instance = new LanguageManager();

        public static LanguageManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Merges the texts of the chosen language (English when there are none for it) into the resources of a window or control
        /// </summary>
        public void SetLanguage(ResourceDictionary resources)
        {
            resources.MergedDictionaries.Add(Load(Configuration.ConfigurationManager.Instance.Language) ?? Load("English"));
        }

        private static ResourceDictionary Load(string language)
        {
            try
            {
                return new ResourceDictionary { Source = new Uri("/GUI;component/src/Translations/" + language + ".xaml", UriKind.Relative) };
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
