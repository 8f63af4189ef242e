/*
 * Adds the cover section. It holds a spacer paragraph, an optional image, a large title naming the
 * domain (and the user, for a user report) and a date line.
 */
using mireza.Migration.Core;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;

namespace mireza.Migration.Report
{
    public partial class Cover
    {
        public static void DefineCover(Configuration configuration, Document document, string domain, string user)
        {
            Section section = document.AddSection();
            Paragraph paragraph = section.AddParagraph();
            paragraph.Format.SpaceAfter = COVER_SPACING;

            string imagePath = ReportGenerator.ResourceFileLocation + ReportGenerator.CoverImage;
            // A custom image is used only if its path is set and the file exists; otherwise the
            // bundled cover image path is kept.
            if (!string.IsNullOrEmpty(configuration.CustomImagePath) && System.IO.File.Exists(configuration.CustomImagePath))
            {
                imagePath = configuration.CustomImagePath;
            }

            // MigraDocCore loads the image at once (MigraDoc drew a placeholder for a missing file).
            if (System.IO.File.Exists(imagePath))
            {
                // If neither file exists, the cover has no image and no exception is raised here.
                Image image = section.AddImage(ImageSource.FromFile(imagePath));
                image.Width = COVER_IMAGE_WIDTH;
            }

            string title = DEFAULT_COVER_TITLE;
            if (!string.IsNullOrEmpty(configuration.CustomReportTitle))
            {
                title = configuration.CustomReportTitle;
            }

            // A non-empty user selects the user title format, filled with title, domain and user;
            // a null or empty user uses title and domain only.
            if (!string.IsNullOrEmpty(user))
            {
                paragraph = section.AddParagraph(string.Format(FORMAT_USER_COVER_TITLE, title, domain, user));
            }
            else
            {
                paragraph = section.AddParagraph(string.Format(FORMAT_COVER_TITLE, title, domain));
            }

            paragraph.Format.Font.Size = 18;
            paragraph.Format.Font.Color = Colors.RoyalBlue;
            paragraph.Format.SpaceBefore = TITLE_SPACE_BEFORE;
            paragraph.Format.SpaceAfter = TITLE_SPACE_AFTER;

            paragraph = section.AddParagraph(COVER_DATE_LABEL);
            paragraph.Format.Font.Size = 14;
            // The date is a field, so it is filled in when the document is rendered rather than
            // when the cover is built.
            paragraph.AddDateField();
        }
    }
}
