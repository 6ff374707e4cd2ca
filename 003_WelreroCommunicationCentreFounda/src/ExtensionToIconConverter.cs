/*
 * Turns a document name into the pack URI of a file-type icon for the tree's Image; the binding
 * converts the returned string into an image source.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    public class ExtensionToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Takes the text after the last dot, lowercased. A name with no dot gives -1 + 1 = 0,
            // so the whole name is used: "readme" falls to the File icon, while "Report.DOCX"
            // gives "docx" and the Word icon.
            var path = (value as string).Substring((value as string).LastIndexOf('.') + 1).ToLower();
            var result = @"/TalvoLix.Foundation.Presentation.WpfControls;component/Resources/FileTypes/{0}.png";
            string extension = null;

            // Several extensions share one icon; every unlisted extension maps to File, including
            // the empty one left by a trailing dot.
            switch (path)
            {
                case "doc":
                case "docx":
                    extension = "Word";
                    break;
                case "xls":
                case "xlsx":
                    extension = "Excel";
                    break;
                case "ppt":
                case "pptx":
                    extension = "PowerPoint";
                    break;
                case "eml":
                case "msg":
                    extension = "Email";
                    break;
                case "pdf":
                    extension = "PDF";
                    break;
                case "rtf":
                    extension = "RichText";
                    break;
                case "txt":
                    extension = "Text";
                    break;
                case "xpf":
                    extension = "XPF";
                    break;
                case "png":
                case "bmp":
                case "gif":
                case "jpg":
                case "jpeg":
                case "tiff":
                    extension = "Picture";
                    break;
                default:
                    extension = "File";
                    break;
            }

            return String.Format(result, extension);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }
}
