// Stand-in for the Plugin.Iconize package: its Font Awesome modules, holding only the icon keys
// this app uses.
using System.Collections.Generic;

namespace Plugin.Iconize.Fonts
{
    public class FontAwesomeRegularModule : IconModule
    {
        /// <summary>
        /// An empty map: no key resolves through this module in this stub, unlike Plugin.Iconize,
        /// whose regular module holds the Font Awesome regular icon set.
        /// </summary>
        public FontAwesomeRegularModule() : base(new Dictionary<string, char>())
        {
        }
    }

    public class FontAwesomeBrandsModule : IconModule
    {
        /// <summary>
        /// Empty here too, whereas the package's brands module holds the Font Awesome brand icons.
        /// </summary>
        public FontAwesomeBrandsModule() : base(new Dictionary<string, char>())
        {
        }
    }

    public class FontAwesomeSolidModule : IconModule
    {
        /// <summary>
        /// Only these keys resolve in this stub; the package's solid module holds the whole Font
        /// Awesome solid set.
        /// </summary>
        public FontAwesomeSolidModule() : base(new Dictionary<string, char>
            {
                { "fas-info", '\uf129' },
                { "fas-upload", '\uf093' },
                { "fas-book", '\uf02d' },
                { "fas-share-square", '\uf14d' },
                { "fas-database", '\uf1c0' },
                { "fas-plus", '\uf067' },
                { "fas-suitcase", '\uf0f2' },
                { "fas-eye", '\uf06e' },
                { "fas-table", '\uf0ce' },
                { "fas-chevron-down", '\uf078' },
                { "fas-filter", '\uf0b0' },
                { "fas-columns", '\uf0db' },
                { "fas-file-import", '\uf56f' },
                { "fas-save", '\uf0c7' },
                { "fas-ban", '\uf05e' },
                { "fas-trash-alt", '\uf2ed' },
                { "fas-download", '\uf019' },
                { "fas-redo", '\uf01e' },
                { "fas-users", '\uf0c0' },
                { "fas-user", '\uf007' },
                { "fas-user-plus", '\uf234' },
                { "fas-sign-in-alt", '\uf2f6' },
                { "fas-sign-out-alt", '\uf2f5' },
                { "fas-power-off", '\uf011' },
                { "fas-wifi", '\uf1eb' },
                { "fas-broadcast-tower", '\uf519' },
                { "fas-map", '\uf279' },
                { "fas-map-marked-alt", '\uf5a0' },
                { "fas-map-marker", '\uf041' },
                { "fas-map-marker-alt", '\uf3c5' },
                { "fas-file-pdf", '\uf1c1' },
                { "fas-bars", '\uf0c9' },
                { "fas-check-square", '\uf14a' },
                { "fas-square", '\uf0c8' },
                { "fas-pencil-alt", '\uf303' },
                { "fas-print", '\uf02f' },
                { "fas-sync", '\uf021' },
                { "fas-cogs", '\uf085' },
                { "fas-file-invoice", '\uf570' },
                { "fas-receipt", '\uf543' },
                { "fas-ellipsis-v", '\uf142' },
                { "fas-list-ul", '\uf0ca' },
                { "fas-hard-hat", '\uf807' },
                { "fas-check", '\uf00c' },
                { "fas-times", '\uf00d' },
                { "fas-home", '\uf015' },
                { "fas-times-circle", '\uf057' },
            })
        {
        }
    }
}
