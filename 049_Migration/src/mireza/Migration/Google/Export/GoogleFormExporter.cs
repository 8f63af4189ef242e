/*
 * Turns a Google Form and all of its responses into export output. One path builds a zip holding
 * an HTML rendering of the form, the images it references and a CSV of the responses; the other
 * builds the CSV alone. Each public entry point checks its arguments, opens a Forms service for
 * the user through GoogleServiceFactory, fetches the form, and gathers every response page with
 * ListAllResponses before handing off to a builder overload. Both builders walk the form items and
 * fill a map from question id to column label, which ExportResponses then uses to lay out the CSV
 * header and cells. The entry points record a destination hash on the InternalDocument before
 * returning the stream.
 */
namespace mireza.Migration.Google.Export
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;

    using mireza.Common;
    using mireza.Migration.Core;

    using ICSharpCode.SharpZipLib.Zip;

    using global::Google.Apis.Forms.v1;
    using global::Google.Apis.Forms.v1.Data;

    using NLog;

    using Path = System.IO.Path;

    /// <summary>
    ///     A class for exporting a Google Forms file.
    /// </summary>
    public static class GoogleFormExporter
    {
        /// <summary>
        /// Shared by every method here; the logger name is the class's full type name.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(typeof(GoogleFormExporter).ToString());

        /// <summary>
        ///     Exports a Google Form file to a stream..
        /// </summary>
        /// <param name="configuration">Current <see cref="Configuration" />.</param>
        /// <param name="document">Internal Document object with details about the Google Form file.</param>
        /// <param name="userEmail">The users email address.</param>
        /// <param name="formId">The forms Id.</param>
        /// <returns>The <see cref="Stream" /> with the exported file.</returns>
        public static Stream ExportForm(
            Configuration configuration,
            InternalDocument document,
            string userEmail,
            string formId)
        {
            // An empty user email or form id is rejected here, before any service is created or
            // any request is sent.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(document, nameof(document));
            ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
            ThrowIf.Argument.IsEmpty(formId, nameof(formId));

            logger.Trace("Exporting Form {0} for user {1} as Form Template only", formId, userEmail);

            GoogleServiceFactory factory = new(configuration);

            // The service acts on behalf of userEmail. Both the form fetch and every response page
            // request go through this one instance.
            FormsService service = factory.FormsService(userEmail, true);

            Form form = service.Forms.Get(formId).Execute();

            logger.Trace("Exporting {0} Form Responses due to API rate limits for form", formId);
            // All pages are merged first, so the builder sees the complete response set in one
            // object.
            ListFormResponsesResponse responses = ListAllResponses(service, formId);

            logger.Trace("Exported {0} form responses in form {1}", responses.Responses?.Count ?? 0, formId);

            // The builder returns the zip stream already rewound to position 0, which the hash
            // step below depends on.
            ResettableCryptoStream returnStream = ExportForm(configuration, form, responses);

            // GetHashString copies the stream from its current position to the end. The hash
            // therefore covers the whole zip, and the stream is left at its end.
            document.DestinationContentHash = GetHashString(configuration, returnStream, document.Id);
            // Rewinds after the hash copy; without this the caller would read an empty stream.
            returnStream.Seek(0, SeekOrigin.Begin);

            return returnStream;
        }

        /// <summary>
        /// Reads every page of the form's responses into the first page's response.
        /// </summary>
        private static ListFormResponsesResponse ListAllResponses(FormsService service, string formId)
        {
            // The same request object is reused for every page, and only its PageToken changes
            // between calls.
            var responsesRequest = service.Forms.Responses.List(formId);
            ListFormResponsesResponse responses = responsesRequest.Execute();
            // The loop runs until a page comes back with no token. Example: the first page holds 2
            // responses and token "a", and the next holds 3 and no token, so the result holds 5
            // responses and the loop ends.
            while (!string.IsNullOrEmpty(responses.NextPageToken))
            {
                responsesRequest.PageToken = responses.NextPageToken;
                ListFormResponsesResponse page = responsesRequest.Execute();
                // A null Responses list on either side counts as empty, so a page without
                // responses adds nothing and does not throw.
                List<FormResponse> merged = new List<FormResponse>(responses.Responses ?? new List<FormResponse>());
                merged.AddRange(page.Responses ?? new List<FormResponse>());
                responses.Responses = merged;
                // Copying the page's token onto the accumulated object is what moves the loop
                // forward and eventually stops it.
                responses.NextPageToken = page.NextPageToken;
            }

            return responses;
        }

        /// <summary>
        ///     Exports a Google Form file to a stream..
        /// </summary>
        /// <param name="configuration">Current <see cref="Configuration" />.</param>
        /// <param name="form">The googleform object.</param>
        /// <param name="listFormResponsesResponse">The list of metadata of the Form.</param>
        /// <returns>The <see cref="ResettableCryptoStream" /> with the exported file.</returns>
        public static ResettableCryptoStream ExportForm(
            Configuration configuration,
            Form form,
            ListFormResponsesResponse listFormResponsesResponse)
        {
            // Each argument is required; the method also reads form.Info without a null check.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(form, nameof(form));
            ThrowIf.Argument.IsNull(listFormResponsesResponse, nameof(listFormResponsesResponse));

            StreamWriter formTemplateOutput;
            string path;
            ZipOutputStream zipOutputStream;
            // Loop counter shared by the scale and grid loops below.
            int x;

            string formDocumentTitle = form.Info.DocumentTitle;
            // Maps question id to column label in the order questions appear. Add throws on a
            // repeated question id, which stops the whole export.
            Dictionary<string, string> formQuestions = new Dictionary<string, string>();

            // The returned zip is written here. This is the only one of the three temp streams
            // outside a using block, because the caller receives it open. Its second hash type
            // comes from the configuration, while the two intermediate streams use Md5 for both.
            ResettableCryptoStream fileOutputStream = new ResettableCryptoStream(
                configuration.StorageContext.GetTempFolder(configuration.ApplicationName) + Guid.NewGuid(),
                FileHashType.Md5,
                FileHashUtils.GetImportType(configuration),
                BackingFileOperation.SelfCleaning);

            // Holds the HTML rendering of the form until it is copied into the zip as one entry.
            ResettableCryptoStream formTemplate = new ResettableCryptoStream(
                configuration.StorageContext.GetTempFolder(configuration.ApplicationName) + Guid.NewGuid(),
                FileHashType.Md5,
                FileHashType.Md5,
                BackingFileOperation.SelfCleaning);

            // Holds the CSV text until it is copied into the zip as one entry.
            ResettableCryptoStream formResponses = new ResettableCryptoStream(
                configuration.StorageContext.GetTempFolder(configuration.ApplicationName) + Guid.NewGuid(),
                FileHashType.Md5,
                FileHashType.Md5,
                BackingFileOperation.SelfCleaning);

            using (formTemplate)
            using (formResponses)
            {
                using (formTemplateOutput = new StreamWriter(formTemplate))
                using (StreamWriter formResponsesOutput = new StreamWriter(formResponses))
                {
                    using ZipOutputStream zip = new ZipOutputStream(fileOutputStream);
                    {
                        // Alias kept so the image and entry helpers below can write to the same
                        // archive.
                        zipOutputStream = zip;
                        // In SharpZipLib, a false IsStreamOwner means closing the zip does not
                        // close fileOutputStream. That stream stays usable so it can be rewound
                        // and returned.
                        zip.IsStreamOwner = false;
                        formTemplateOutput.Write("<html><body>");
                        // Title and description are HTML-encoded, like every form-supplied text
                        // written below.
                        formTemplateOutput.Write("<h1>{0}</h1><p>{1}</p><hr><br>", WebUtility.HtmlEncode(form.Info.Title), WebUtility.HtmlEncode(form.Info.Description));

                        logger.Trace("Started Exporting Form Template information to {0}", formDocumentTitle);
                        if (form.Items != null)
                        {
                            foreach (Item item in form.Items)
                            {
                                // Item kinds are checked in a fixed order and only the first match
                                // is rendered. An item matching none of them adds nothing to the
                                // page.
                                if (item.QuestionItem != null)
                                {
                                    // Records the question for the CSV so its column lines up with
                                    // the answers keyed by the same id.
                                    formQuestions.Add(item.QuestionItem.Question.QuestionId, item.Title);
                                    formTemplateOutput.Write("<div class='title'><b>{0}</b><br/>", WebUtility.HtmlEncode(item.Title));

                                    // Some forms may have an attached Image URL to help explain the question.
                                    if (item.QuestionItem.Image != null && !string.IsNullOrEmpty(item.QuestionItem.Image.ContentUri))
                                    {
                                        // A failed download does not abort the export. The catch
                                        // keeps the remote URI as the image source instead of a
                                        // file inside the zip.
                                        try
                                        {
                                            // Uses the last path segment as the zip entry name.
                                            // Example: a URI ending in "/pic.png" gives "pic.png",
                                            // and the img tag below refers to that relative name.
                                            path = Path.GetFileName(item.QuestionItem.Image.ContentUri);

                                            using (WebClient curlRequest = new WebClient())
                                            using (Stream stream = curlRequest.OpenRead(item.QuestionItem.Image.ContentUri))
                                            {
                                                ZipUtils.AddStreamToZipFile(zipOutputStream, path, stream);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // New FormesForSpreadsheets:download-as-addon contentURI mostly resolve to 404 or 503 pages
                                            path = item.QuestionItem.Image.ContentUri;
                                            logger.Warn(e, "Image located at {0} not found and will NOT be exported", item.QuestionItem.Image.ContentUri);
                                        }

                                        // Runs whether or not the download succeeded, with path
                                        // holding either the zip entry name or the original URI.
                                        formTemplateOutput.Write("</div><div class='image'>");
                                        formTemplateOutput.Write("<img src='" + WebUtility.HtmlEncode(path) + "'/>");
                                    }

                                    formTemplateOutput.Write("<input type='name'>");

                                    if (item.QuestionItem.Question?.ChoiceQuestion != null)
                                    {
                                        // Only three choice types are rendered. Any other type
                                        // throws, which ends the whole export, not just this item.
                                        switch (item.QuestionItem.Question.ChoiceQuestion.Type)
                                        {
                                            case "RADIO":
                                                foreach (Option option in item.QuestionItem.Question.ChoiceQuestion.Options)
                                                {
                                                    string optionValue = option.Value ?? string.Empty;
                                                    // Every option shares the question id as its input
                                                    // name, so the browser treats the options as one
                                                    // group.
                                                    formTemplateOutput.Write("<input type='{0}' name='{1}'><label>{2}</label>", "radio", WebUtility.HtmlEncode(item.QuestionItem.Question.QuestionId), WebUtility.HtmlEncode(optionValue));
                                                }

                                                break;

                                            case "CHECKBOX":
                                                foreach (Option option in item.QuestionItem.Question.ChoiceQuestion.Options)
                                                {
                                                    string optionValue = option.Value ?? string.Empty;
                                                    formTemplateOutput.Write("<input type='{0}' name='{1}'><label>{2}</label>", "checkbox", WebUtility.HtmlEncode(item.QuestionItem.Question.QuestionId), WebUtility.HtmlEncode(optionValue));
                                                }

                                                break;

                                            case "DROP_DOWN":
                                                formTemplateOutput.Write("<select id='fname' name='fname'>");
                                                // A hidden, disabled first option shows the question
                                                // id as placeholder text until a value is picked.
                                                formTemplateOutput.Write("<option value='' selected disabled hidden>{0}</option>", WebUtility.HtmlEncode(item.QuestionItem.Question.QuestionId));

                                                foreach (Option option in item.QuestionItem.Question.ChoiceQuestion.Options)
                                                {
                                                    // A null option value becomes an empty string, used
                                                    // for both the submitted value and the visible text.
                                                    formTemplateOutput.Write("<option value='{0}'>{1}</option>", WebUtility.HtmlEncode(option.Value ?? string.Empty), WebUtility.HtmlEncode(option.Value ?? string.Empty));
                                                }

                                                formTemplateOutput.Write("</select>");
                                                break;
                                            default:
                                                {
                                                    throw new NotImplementedException("ChoiceQuestion without Type found");
                                                }
                                        }
                                    }
                                    else if (item.QuestionItem.Question?.TextQuestion != null)
                                    {
                                        // "is true" treats a null Paragraph as false, so only an
                                        // explicit true gives a multi-line box.
                                        if (item.QuestionItem.Question.TextQuestion.Paragraph is true)
                                        {
                                            formTemplateOutput.Write("<textarea maxlength='100' rows='4' cols='50'></textarea>");
                                        }
                                        else
                                        {
                                            formTemplateOutput.Write("<input type='text' placeholder=''>");
                                        }
                                    }
                                    else if (item.QuestionItem.Question?.ScaleQuestion != null)
                                    {
                                        formTemplateOutput.Write("<table style='width: 1000px;' border='1' cellspacing='1' cellpadding='1'>");
                                        formTemplateOutput.Write("<tbody>");
                                        formTemplateOutput.Write("<tr>");
                                        formTemplateOutput.Write("<td style='vertical-align: top;'>" + WebUtility.HtmlEncode(item.QuestionItem.Question.ScaleQuestion.LowLabel) + "<br/>");
                                        formTemplateOutput.Write("<br/>");
                                        // Missing bounds default to 1 and 5. If low is not below
                                        // high, both are reset to 1..5. Example: Low 3 and High 3
                                        // give five buttons, while Low 0 and High 10 give eleven.
                                        int low = item.QuestionItem.Question.ScaleQuestion.Low ?? 1;
                                        int high = item.QuestionItem.Question.ScaleQuestion.High ?? 5;

                                        if (low >= high)
                                        {
                                            low = 1;
                                            high = 5;
                                        }

                                        // The upper bound is inclusive. Each step writes a small
                                        // table with the number above a radio button named by the
                                        // question id, so all buttons form one group.
                                        for (x = low; x < high + 1; x++)
                                        {
                                            formTemplateOutput.Write("<tbody>");
                                            formTemplateOutput.Write(string.Format("<table style='width:75px !important;text-align:center;'><tr><td>{0:d}</td></tr>", x));
                                            formTemplateOutput.Write("<tr>" + "<td><input name='" + WebUtility.HtmlEncode(item.QuestionItem.Question.QuestionId) + "' type='radio'></input></td>" + "</tr></table>");
                                            formTemplateOutput.Write("<br/>");
                                        }

                                        formTemplateOutput.Write("<tbody>");
                                        formTemplateOutput.Write("<tr>");
                                        formTemplateOutput.Write("<td style='vertical-align: top;'>" + WebUtility.HtmlEncode(item.QuestionItem.Question.ScaleQuestion.HighLabel) + "<br/>");
                                        formTemplateOutput.Write("<br/>");
                                    }
                                    else if (item.QuestionItem.Question?.DateQuestion != null)
                                    {
                                        // Date questions get a fixed calendar-style block; nothing
                                        // in it depends on the question.
                                        formTemplateOutput.Write("<table style='background:#ccc'><tbody><tr>");
                                        formTemplateOutput.Write("<t>September 2023</h>");
                                        formTemplateOutput.Write("<tel><a href='#'>Previous</a><a href='#'>Next</a></td></tel>");
                                        formTemplateOutput.Write("<notr><td>Mon</td><td>Tue</td><td>Wed</td><td>Thu</td><td>Fri</td><td>Sat</td><td>Sun</td></tr>");
                                    }
                                    else if (item.QuestionItem.Question?.TimeQuestion != null)
                                    {
                                        // Time questions get fixed placeholder text; nothing in it
                                        // depends on the question.
                                        formTemplateOutput.Write("<time>");
                                        formTemplateOutput.Write("<h2>Basic Time HTML</h2>");
                                        formTemplateOutput.Write("<p>The time element only has one attribute you can use datetime. The content inside the element should be the time.</p>");
                                        formTemplateOutput.Write("</time>");
                                    }
                                    else if (item.QuestionItem.Question?.FileUploadQuestion != null)
                                    {
                                        // Upload questions render a file picker plus a submit
                                        // button.
                                        formTemplateOutput.Write("<input type='file' id='myFile' name='file'>");
                                        formTemplateOutput.Write("<input type='submit'>");
                                        formTemplateOutput.Write("<br/>");
                                    }

                                    // Closes each question with a line break, whatever its type.
                                    formTemplateOutput.Write("<br/>");
                                }
                                else if (item.QuestionGroupItem != null)
                                {
                                    // Grid items render as a table with one row per row question
                                    // and one input per column option.
                                    formTemplateOutput.Write("<div class='title'><b>{0}</b><br/>", WebUtility.HtmlEncode(item.Title));

                                    formTemplateOutput.Write("<div class='image'></div>");

                                    formTemplateOutput.Write("<table>");
                                    formTemplateOutput.Write("<tr>");

                                    // First column title for rows that will follow
                                    formTemplateOutput.Write("<th></th>");

                                    // write out headers
                                    int numCols = 0;
                                    // Counts the column options while writing headers; every row
                                    // below writes this many inputs. An option flagged IsOther is
                                    // headed "other" instead of its value.
                                    foreach (Option columnQuestion in item.QuestionGroupItem.Grid.Columns.Options)
                                    {
                                        formTemplateOutput.Write("<th>" + (columnQuestion.IsOther is true ? "other" : WebUtility.HtmlEncode(columnQuestion.Value)) + "<br/></th>");
                                        numCols++;
                                    }

                                    formTemplateOutput.Write("<br/>");

                                    string choiceType = "radio";
                                    // Only a "CHECKBOX" column type gives checkboxes; any other
                                    // value, null included, gives radio buttons.
                                    if (item.QuestionGroupItem.Grid.Columns.Type == "CHECKBOX")
                                    {
                                        choiceType = "checkbox";
                                    }

                                    // Write out all rows, each row having a label, a radio button or checkbox per column
                                    foreach (Question rowQuestion in item.QuestionGroupItem.Questions)
                                    {
                                        // Each grid row is its own question in responses, labelled
                                        // "item title(row title)". Example: item "Rate" with row
                                        // "Speed" gives the column "Rate(Speed)".
                                        formQuestions.Add(
                                            rowQuestion.QuestionId,
                                            item.Title + "(" + rowQuestion.RowQuestion.Title + ")");

                                        formTemplateOutput.Write("<tr>");

                                        formTemplateOutput.Write("<td>" + WebUtility.HtmlEncode(rowQuestion.RowQuestion.Title) + "<br/></td>");

                                        for (x = 0; x < numCols; x++)
                                        {
                                            // Inputs in a row share the row's question id as their
                                            // name, so each row is a separate radio group.
                                            formTemplateOutput.Write(
                                                "<td><input name='{0}' type='{1}'></input></td>",
                                                WebUtility.HtmlEncode(rowQuestion.QuestionId),
                                                choiceType);
                                        }

                                        formTemplateOutput.Write("<br/>");
                                    }

                                    formTemplateOutput.Write("</table>");
                                }
                                else if (item.TextItem != null)
                                {
                                    formTemplateOutput.Write("<div class='title'><b>{0}</b><br/>", WebUtility.HtmlEncode(item.Title));
                                    formTemplateOutput.Write("<span>{0}</span><br/>", WebUtility.HtmlEncode(item.Description));
                                    formTemplateOutput.Write("<br/>");
                                }
                                else if (item.ImageItem != null)
                                {
                                    try
                                    {
                                        // Same download-into-zip approach as question images. On
                                        // failure the remote URI is used as the source.
                                        path = Path.GetFileName(item.ImageItem.Image.ContentUri);
                                        using (WebClient curlRequest = new WebClient())
                                        using (Stream stream = curlRequest.OpenRead(item.ImageItem.Image.ContentUri))
                                        {
                                            ZipUtils.AddStreamToZipFile(zipOutputStream, path, stream);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // New FormesForSpreadsheets:download-as-addon contentURI mostly resolve to 404 or 503 pages
                                        path = item.ImageItem.Image.ContentUri;
                                        logger.Warn(e, "Image located at {0} not found and will NOT be exported", item.ImageItem.Image.ContentUri);
                                    }

                                    formTemplateOutput.Write("<div class='title'><b>{0}</b><br/>", WebUtility.HtmlEncode(item.Title));
                                    // Writes the image with its alt text and width; a null width
                                    // formats as an empty attribute value.
                                    formTemplateOutput.Write(
                                        "<div class='image'>" + "<img src='{0}' alt='{1}' width='{2}' >",
                                        WebUtility.HtmlEncode(path),
                                        WebUtility.HtmlEncode(item.ImageItem.Image.AltText),
                                        item.ImageItem.Image.Properties.Width);
                                    formTemplateOutput.Write("<br/>");
                                }
                                else if (item.VideoItem != null)
                                {
                                    formTemplateOutput.Write("<div class='title'><b>{0}</b><br/>", WebUtility.HtmlEncode(item.Title));
                                    string imageId = item.VideoItem.Video.YoutubeUri;
                                    // When the URI contains '=', the text after the first '=' is
                                    // treated as a video id and turned into a thumbnail image
                                    // address. Example: "...watch?v=abc" gives the id "abc". A URI
                                    // without '=' is used unchanged.
                                    if (imageId.Contains("="))
                                    {
                                        imageId = imageId.Substring(imageId.IndexOf("=", StringComparison.Ordinal) + 1);
                                        imageId = "https://img.youtube.com/vi/" + imageId + "/0.jpg";
                                    }

                                    formTemplateOutput.Write("<div class='image'>" + "<video src='{0}' width='{1}' />", WebUtility.HtmlEncode(imageId), item.VideoItem.Video.Properties.Width);
                                    formTemplateOutput.Write("<br/>");
                                }
                                else if (item.PageBreakItem != null)
                                {
                                    // Page breaks render as plain text labels, not as separate
                                    // pages.
                                    formTemplateOutput.Write("<p>Page Title:  " + WebUtility.HtmlEncode(item.Title) + "</p>");
                                    formTemplateOutput.Write("<p>Description:  " + WebUtility.HtmlEncode(item.Description) + "</p>");
                                }

                                // Pushes each item's buffered HTML into the backing stream as the
                                // loop goes.
                                formTemplateOutput.Flush();
                            }
                        }

                        // The closing tags and final flush must come before the stream is added to
                        // the zip, or the entry would be cut short.
                        formTemplateOutput.Write("</body></html>");
                        formTemplateOutput.Flush();

                        // Entry names come from the form's document title, so the HTML and CSV
                        // entries share a base name.
                        path = formDocumentTitle + ".formtemplate.html";
                        ZipUtils.AddStreamToZipFile(zipOutputStream, path, formTemplate);

                        // Must run after the item loop, because formQuestions is filled during
                        // that loop and sets the CSV columns.
                        ExportResponses(
                            listFormResponsesResponse,
                            formResponsesOutput,
                            formQuestions);

                        path = formDocumentTitle + ".formresponses.csv";
                        ZipUtils.AddStreamToZipFile(zipOutputStream, path, formResponses);
                    }

                    // Closing writes the archive's central directory into fileOutputStream.
                    // Because the zip does not own that stream, it stays open for the rewind
                    // below.
                    zipOutputStream.Close();

                    // The caller hashes the zip from the current position, so it must start at the
                    // beginning.
                    fileOutputStream.Seek(0, SeekOrigin.Begin);
                }
            }

            // The two intermediate streams are disposed when their using blocks end; only the zip
            // stream reaches the caller.
            return fileOutputStream;
        }

        /// <summary>
        ///     Exports a Google Form file to a stream..
        /// </summary>
        /// <param name="configuration">Current <see cref="Configuration" />.</param>
        /// <param name="document">Internal Document object with details about the Google Form file.</param>
        /// <param name="userEmail">The users email address.</param>
        /// <param name="formId">The forms Id.</param>
        /// <returns>The <see cref="Stream" /> with the exported file.</returns>
        public static Stream ExportFormResponses(
            Configuration configuration,
            InternalDocument document,
            string userEmail,
            string formId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(document, nameof(document));
            ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
            ThrowIf.Argument.IsEmpty(formId, nameof(formId));

            logger.Trace("Exporting only Form responses for {0} for user {1}", formId, userEmail);

            GoogleServiceFactory factory = new(configuration);

            FormsService service = factory.FormsService(userEmail, true);

            Form form = service.Forms.Get(formId).Execute();

            logger.Trace("Exporting {0} Form Responses due to API rate limits for form", formId);
            // Same paging as the template export, so the CSV holds every response.
            ListFormResponsesResponse responses = ListAllResponses(service, formId);

            logger.Trace("Exported {0} form responses in form {1}", responses.Responses?.Count ?? 0, formId);

            // Builds a plain CSV stream with no zip around it.
            ResettableCryptoStream returnStream = ExportFormResponses(configuration, form, responses);

            // The hash is read straight from the CSV stream, without the copy that the zip path
            // uses.
            document.DestinationContentHash = returnStream.GetDestinationHash();
            // Marks the document as the responses export of the form by adding a suffix to its
            // location.
            document.OriginalLocation += "/responses";

            return returnStream;
        }

        /// <summary>
        /// Builds the same question map as the template export, with the same labels, but writes
        /// only the CSV.
        /// </summary>
        private static ResettableCryptoStream ExportFormResponses(Configuration configuration, Form form, ListFormResponsesResponse listFormResponsesResponse)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(form, nameof(form));
            ThrowIf.Argument.IsNull(listFormResponsesResponse, nameof(listFormResponsesResponse));

            var formDocumentTitle = form.Info.DocumentTitle;
            var formQuestions = new Dictionary<string, string>();
            var fileOutputStream = new ResettableCryptoStream(
                configuration.StorageContext.GetTempFolder(configuration.ApplicationName)
                + Guid.NewGuid(),
                FileHashType.Md5,
                FileHashType.Md5,
                BackingFileOperation.SelfCleaning);
            // The writer is flushed by ExportResponses before the stream is rewound, so all CSV
            // text reaches the stream.
            var formResponsesOutput = new StreamWriter(fileOutputStream);

            logger.Trace("Started Exporting Form information to {0}", formDocumentTitle);


            if (form.Items != null)
            {
                foreach (Item item in form.Items)
                {
                    // Non-question items add no column. Add throws on a repeated question id here
                    // too.
                    if (item.QuestionItem != null)
                    {
                        formQuestions.Add(item.QuestionItem.Question.QuestionId, item.Title);
                    }
                    else if (item.QuestionGroupItem != null)
                    {
                        // Each grid row becomes its own column, labelled exactly as in the
                        // template export.
                        foreach (Question rowQuestion in item.QuestionGroupItem.Questions)
                        {
                            formQuestions.Add(
                                rowQuestion.QuestionId,
                                item.Title + "(" + rowQuestion.RowQuestion.Title + ")");
                        }
                    }
                }
            }

            ExportResponses(
                listFormResponsesResponse,
                formResponsesOutput,
                formQuestions);

            // Rewinds so the hash and the caller read from the first byte.
            fileOutputStream.Seek(0, SeekOrigin.Begin);
            return fileOutputStream;
        }

        /// <summary>
        /// Writes one header row, then one row per non-null response. Columns come from
        /// formQuestions: Values give the header and Keys pick each answer. A Dictionary enumerates
        /// its Keys and Values in matching order, so headers and cells line up.
        /// </summary>
        private static void ExportResponses(
            ListFormResponsesResponse listFormResponsesResponse,
            StreamWriter responseFile,
            Dictionary<string, string> formQuestions)
        {
            // Four fixed columns come first, and the question titles follow after them.
            responseFile.Write("Response Number,Response Create Time,Response Last Submit Time,Respondent email");
            foreach (string questionName in formQuestions.Values)
            {
                // Each title is quoted and any inner quote is doubled. Example: He said "hi"
                // becomes "He said ""hi""", so commas and quotes inside titles stay in one cell.
                responseFile.Write(",\"" + (questionName ?? string.Empty).Replace("\"", "\"\"") + "\"");
            }

            responseFile.WriteLine(string.Empty);

            if (listFormResponsesResponse.Responses != null)
            {
                // Counts only non-null responses, so a null entry leaves no gap in the numbering.
                int responseNumber = 0;
                foreach (FormResponse formResponse in listFormResponsesResponse.Responses)
                {
                    if (formResponse != null)
                    {
                        responseFile.Write(++responseNumber + ",");
                        if (formResponse.CreateTimeDateTimeOffset != null)
                        {
                            // Times are written as UTC short dates in the current culture's "d"
                            // format. A missing time writes neither the value nor its comma.
                            responseFile.Write(formResponse.CreateTimeDateTimeOffset.Value.UtcDateTime.ToString("d") + ",");
                        }

                        if (formResponse.LastSubmittedTimeDateTimeOffset != null)
                        {
                            responseFile.Write(formResponse.LastSubmittedTimeDateTimeOffset.Value.UtcDateTime.ToString("d") + ",");
                        }

                        // The email is written without quoting; a null email writes nothing.
                        responseFile.Write(formResponse.RespondentEmail);

                        foreach (string formQuestionKey in formQuestions.Keys)
                        {
                            // The comma is written before the lookup, so every question gets a
                            // cell even when it has no answer.
                            responseFile.Write(",");
                            // An answer with neither text nor file-upload content leaves the cell
                            // empty.
                            if (formResponse.Answers != null && formResponse.Answers.ContainsKey(formQuestionKey))
                            {
                                if (formResponse.Answers[formQuestionKey].TextAnswers != null)
                                {
                                    StringBuilder responseValues = new StringBuilder();
                                    // Multiple answers, such as checkbox picks, are joined with ",
                                    // " into one cell. Example: "a" and b"c give the cell "a,
                                    // b""c".
                                    foreach (TextAnswer textAnswer in formResponse.Answers[formQuestionKey].TextAnswers.Answers)
                                    {
                                        if (!string.IsNullOrEmpty(responseValues.ToString()))
                                        {
                                            responseValues.Append(", ");
                                        }

                                        responseValues.Append(textAnswer.Value.Replace("\"", "\"\""));
                                    }

                                    // Quotes are added only around a non-empty result; an answer
                                    // with no values leaves the cell empty.
                                    if (!string.IsNullOrEmpty(responseValues.ToString()))
                                    {
                                        responseValues = new StringBuilder("\"" + responseValues + "\"");
                                    }

                                    responseFile.Write(responseValues);
                                }
                                else if (formResponse.Answers[formQuestionKey].FileUploadAnswers != null)
                                {
                                    StringBuilder responseValues = new StringBuilder();
                                    // Upload answers are listed by file name, joined and quoted
                                    // the same way as text answers.
                                    foreach (FileUploadAnswer fileUploadAnswer in formResponse.Answers[formQuestionKey].FileUploadAnswers.Answers)
                                    {
                                        if (!string.IsNullOrEmpty(responseValues.ToString()))
                                        {
                                            responseValues.Append(", ");
                                        }

                                        responseValues.Append(fileUploadAnswer.FileName.Replace("\"", "\"\""));
                                    }

                                    if (!string.IsNullOrEmpty(responseValues.ToString()))
                                    {
                                        responseValues = new StringBuilder("\"" + responseValues + "\"");
                                    }

                                    responseFile.Write(responseValues);
                                }
                            }
                        }

                        responseFile.WriteLine(string.Empty);
                        // Each row is flushed as soon as it is complete.
                        responseFile.Flush();
                    }
                }
            }

            // The final flush also covers the case with no responses, so the header alone still
            // reaches the stream.
            responseFile.Flush();
        }

        /// <summary>
        /// Gets the destination hash of a stream by copying it into a self-cleaning backing file.
        /// </summary>
        /// <param name="configuration">Current <see cref="Configuration" />.</param>
        /// <param name="importedFileStream">The stream to hash.</param>
        /// <param name="originalDocumentId">The Id of the source document, used for logging.</param>
        /// <returns>The hash string.</returns>
        private static string GetHashString(Configuration configuration, Stream importedFileStream, string originalDocumentId)
        {
            // Hashes a stream by copying it into a fresh temp stream that uses the same hash types
            // as the zip stream.
            ResettableCryptoStream backingStream;
            string backingPath;
            string returnValue = string.Empty;

            backingPath = configuration.StorageContext.GetTempFolder(configuration.ApplicationName)
                          + Guid.NewGuid();

            backingStream = new ResettableCryptoStream(
                backingPath,
                FileHashType.Md5,
                FileHashUtils.GetImportType(configuration),
                BackingFileOperation.SelfCleaning);

            try
            {
                // Copies from the input's current position to its end, so the caller must pass a
                // rewound stream and rewind it again afterwards.
                importedFileStream.CopyTo(backingStream);
                returnValue = backingStream.GetDestinationHash();
            }
            finally
            {
                // Disposes the temp stream even when the copy or hash throws; the exception still
                // reaches the caller.
                backingStream.Dispose();
            }

            // Logs the document id with the hash it produced.
            logger.Trace(
                "Finished exporting file for sourceFileId: {0}, imageHash={1}",
                originalDocumentId,
                returnValue);

            return returnValue;
        }
    }
}
