// Stand-in for the MahApps.Metro 1.x theme API: a theme and an accent are resource dictionaries
// (Styles/Accents/*.xaml) merged into the application's resources, found and swapped by their source.
using System;
using System.Linq;
using System.Windows;

namespace MahApps.Metro
{
    public class AppTheme
    {
        internal AppTheme(string name) { Resources = Load(name); }
        internal ResourceDictionary Resources { get; }
        internal static ResourceDictionary Load(string name) => new ResourceDictionary { Source = new Uri($"pack://application:,,,/MahApps.Metro;component/Styles/Accents/{name}.xaml") };
    }

    public class Accent
    {
        internal Accent(string name) { Resources = AppTheme.Load(name); }
        internal ResourceDictionary Resources { get; }
    }

    public static class ThemeManager
    {
        /// <summary>
        /// Only BaseLight and three accents are known here, whereas MahApps.Metro 1.x also has
        /// BaseDark and many more accents; other names give null from GetAccent and are neither
        /// detected nor removed.
        /// </summary>
        static readonly string[] themes = { "BaseLight" };
        static readonly string[] accents = { "Blue", "Crimson", "Orange" };

        static string? NameOf(ResourceDictionary d, string[] names) =>
            names.FirstOrDefault(n => d.Source != null && d.Source.OriginalString.EndsWith($"/Styles/Accents/{n}.xaml", StringComparison.OrdinalIgnoreCase));

        public static Accent? GetAccent(string name) => accents.Contains(name) ? new Accent(name) : null;

        /// <summary>The theme and accent merged into the application's resources; null when either is missing.</summary>
        public static Tuple<AppTheme, Accent>? DetectAppStyle(Application app)
        {
            var dicts = app.Resources.MergedDictionaries;
            string? theme = dicts.Select(d => NameOf(d, themes)).LastOrDefault(n => n != null);
            string? accent = dicts.Select(d => NameOf(d, accents)).LastOrDefault(n => n != null);
            return theme == null || accent == null ? null : Tuple.Create(new AppTheme(theme), new Accent(accent));
        }

        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            var dicts = app.Resources.MergedDictionaries;
            foreach (var d in dicts.Where(d => NameOf(d, themes) != null || NameOf(d, accents) != null).ToList()) dicts.Remove(d);
            dicts.Add(newAccent.Resources);
            dicts.Add(newTheme.Resources);
        }
    }
}
