// Stand-in for the Iconize plugins: icon modules, keys resolved to characters, IconLabel and IconImage
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Iconize
{
    public interface IIcon
    {
        string Key { get; }
        char Character { get; }
    }

    public interface IIconModule
    {
        string FontFamily { get; }
        IIcon GetIcon(string key);
    }

    internal class Icon : IIcon
    {
        public Icon(string key, char character)
        {
            Key = key;
            Character = character;
        }

        public string Key { get; }
        public char Character { get; }
    }

    public class IconModule : IIconModule
    {
        readonly Dictionary<string, IIcon> icons;

        /// <summary>
        /// fontName and fontPath are ignored here, while the real module names and loads its font
        /// file from them.
        /// </summary>
        public IconModule(string fontFamily, string fontName, string fontPath, IEnumerable<IIcon> icons)
        {
            FontFamily = fontFamily;
            this.icons = icons.ToDictionary(i => i.Key);
        }

        public string FontFamily { get; }

        public IIcon GetIcon(string key) => icons.TryGetValue(key, out var icon) ? icon : null;
    }

    public static class IconListExtensions
    {
        public static void Add(this IList<IIcon> icons, string key, char character) => icons.Add(new Icon(key, character));
    }

    public static class Iconize
    {
        static readonly List<IIconModule> modules = new List<IIconModule>();

        public static Initializer With(IIconModule module)
        {
            modules.Add(module);
            return new Initializer();
        }

        public static IIcon FindIcon(string key, out IIconModule module)
        {
            foreach (var m in modules)
            {
                var icon = key == null ? null : m.GetIcon(key);
                if (icon != null)
                {
                    module = m;
                    return icon;
                }
            }
            module = null;
            return null;
        }

        public sealed class Initializer
        {
            public Initializer With(IIconModule module) => Iconize.With(module);
        }
    }
}

namespace Plugin.Iconize.Fonts
{
    public sealed class FontAwesomeModule : IconModule
    {
        /// <summary>
        /// Only these keys resolve in this stub, and any other FontAwesome key gives null, unlike
        /// the real module, which covers the whole font.
        /// </summary>
        public FontAwesomeModule() : base("FontAwesome", "FontAwesome", "fontawesome.ttf", new IIcon[]
            {
                new Icon("fa-refresh", '\uf021'),
                new Icon("fa-arrow-left", '\uf060'),
                new Icon("fa-book", '\uf02d'),
                new Icon("fa-clock-o", '\uf017'),
                new Icon("fa-cog", '\uf013'),
                new Icon("fa-crosshairs", '\uf05b'),
                new Icon("fa-ellipsis-h", '\uf141'),
                new Icon("fa-ellipsis-v", '\uf142'),
                new Icon("fa-eraser", '\uf12d'),
                new Icon("fa-file-o", '\uf016'),
                new Icon("fa-list", '\uf03a'),
                new Icon("fa-location-arrow", '\uf124'),
                new Icon("fa-map", '\uf279'),
                new Icon("fa-play", '\uf04b'),
                new Icon("fa-road", '\uf018'),
                new Icon("fa-share-alt", '\uf1e0'),
                new Icon("fa-shopping-cart", '\uf07a'),
                new Icon("fa-trash", '\uf1f8'),
                new Icon("fa-user", '\uf007'),
            })
        {
        }
    }
}

namespace FormsPlugin.Iconize
{
    using Xamarin.Forms;

    public class IconLabel : Label
    {
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == TextProperty.PropertyName)
            {
                var icon = global::Plugin.Iconize.Iconize.FindIcon(Text, out var module);
                if (icon != null)
                {
                    FontFamily = module.FontFamily;
                    Text = icon.Character.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Icon and IconColor are plain properties with nothing drawing them, so no icon appears,
    /// unlike the real IconImage.
    /// </summary>
    public class IconImage : Image
    {
        public string Icon { get; set; }
        public Color IconColor { get; set; }
    }
}
