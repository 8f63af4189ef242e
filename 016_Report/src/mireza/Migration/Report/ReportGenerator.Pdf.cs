using mireza.Migration.Core;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.Rendering;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;

namespace mireza.Migration.Report
{
    /// <summary>
    /// The PDF form of the report (078's other format): GenerateReports of 016's ReportGenerator, whose
    /// class stays out as the older copy of 056's. The documents are built by 016's MigraDoc writers and
    /// rendered by MigraDocCore (PdfSharpCore embeds the fonts).
    /// </summary>
    public partial class ReportGenerator
    {
        public static void GenerateReports(Configuration configuration, string location, string domain, TotalStatistics totalStatistics, List<UserStatistics> userStatisticsList, List<ItemResultExport> exportResults,
            List<ItemResultImport> importResults, string averageExport, string averageImport,
            string runTime, string dateString)
        {
            // MigraDocCore reads images (the cover) through ImageSharp.
            if (ImageSource.ImageSourceImpl == null)
            {
                ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
            }
            //We clear the memory as much as possible before we call the migra doc to produce the documents...
            MemoryUtils.FlushMemory(true);
            // For improved ram utilization...
            Dictionary<string, List<ItemResultExport>> exportLookup = new Dictionary<string, List<ItemResultExport>>();
            Dictionary<string, List<ItemResultImport>> importLookup = new Dictionary<string, List<ItemResultImport>>();
            PdfReportWriter.GroupFailedResultsByUser(userStatisticsList, exportResults, importResults, exportLookup, importLookup);

            MemoryUtils.FlushMemory(true);

            string filePath;
            Document document;
            Document mainDocument = ReportDocumentBuilder.BuildFullReport(configuration, domain, totalStatistics, userStatisticsList, exportLookup, importLookup, averageExport, averageImport, runTime);
            PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true) { Document = mainDocument };
            pdfRenderer.RenderDocument();

            filePath = String.Format(@"{0}_Report_{1}.pdf", location, dateString);
            pdfRenderer.PdfDocument.Save(filePath);

            // The PDF is disposed and detached right after saving, so it is not held while user
            // reports render.
            pdfRenderer.PdfDocument.Dispose();
            pdfRenderer.PdfDocument = null;

            MemoryUtils.FlushMemory(true);

            // User PDFs are produced only when the configuration asks for them; otherwise just the
            // overall PDF is written.
            if (configuration.ProduceUserReports == true)
            {
                // Sequential on purpose: each user document is rendered, saved, disposed and
                // flushed before the next one starts, keeping only one PDF in memory.
                foreach (UserStatistics userStatistics in userStatisticsList)
                {
                    document = ReportDocumentBuilder.BuildUserReport(configuration, domain, exportLookup, importLookup, userStatistics);
                    PdfDocumentRenderer pdfRenderer2 = new PdfDocumentRenderer(true) { Document = document };
                    pdfRenderer2.RenderDocument();

                    filePath = String.Format(@"{0}_UserReport_{1}_{2}.pdf", location, userStatistics.UserId.Replace('/', '-'), dateString);
                    pdfRenderer2.PdfDocument.Save(filePath);
                    //Memoryleak clean up...
                    pdfRenderer2.PdfDocument.Dispose();
                    pdfRenderer2.PdfDocument = null;

                    document = null;
                    MemoryUtils.FlushMemory(true);
                }
            }

            //Free up memory before we start working on the lookups again.
            exportLookup.Clear();
            importLookup.Clear();

            exportLookup = null;
            importLookup = null;
            MemoryUtils.FlushMemory(true);
        }
    }
}
