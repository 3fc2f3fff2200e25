// Stand-in for the Syncfusion.SfPdfViewer.XForms package: a viewer that draws no page. It shows
// one Label with the loaded document's page count and size, or "No document".
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    /// <summary>
    /// The viewer's toolbar settings, kept as given: this viewer has no toolbar.
    /// </summary>
    public class Toolbar
    {
        public bool Enabled { get; set; } = true;
    }

    public class SfPdfViewer : ContentView
    {
        public static readonly BindableProperty InputFileStreamProperty =
            BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SfPdfViewer)bindable).LoadDocument((Stream)newValue));

        // A page object's dictionary holds "/Type /Page"; the page tree's holds "/Type /Pages".
        private static readonly Regex PageObject = new Regex(@"/Type\s*/Page(?=[\s/<>\[\]()%{}]|$)", RegexOptions.Compiled);

        private readonly Label summary = new Label { Text = "No document" };

        public SfPdfViewer()
        {
            Content = summary;
        }

        /// <summary>
        /// The document to show; setting it loads it, null unloads.
        /// </summary>
        public Stream InputFileStream
        {
            get { return (Stream)GetValue(InputFileStreamProperty); }
            set { SetValue(InputFileStreamProperty, value); }
        }

        public Toolbar Toolbar { get; set; } = new Toolbar();

        /// <summary>
        /// Reads the whole document (from its start when the stream can seek) into memory.
        /// </summary>
        public void LoadDocument(Stream stream)
        {
            if (stream == null)
            {
                summary.Text = "No document";
                return;
            }

            byte[] document;
            using (MemoryStream copy = new MemoryStream())
            {
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                stream.CopyTo(copy);
                document = copy.ToArray();
            }

            int pages = PageObject.Matches(Encoding.Latin1.GetString(document)).Count;
            summary.Text = pages + (pages == 1 ? " page, " : " pages, ") + document.Length + " bytes";
        }
    }
}
