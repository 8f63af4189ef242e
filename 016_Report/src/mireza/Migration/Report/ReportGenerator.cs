/*
 * Turns migration statistics into report files whose names start with the location prefix and end
 * with the date string: an HTML summary and per-user HTML pages, or a PDF summary and optional
 * per-user PDFs. Both entry points hand two empty lookups, the user list and the export and import
 * results to ReportWriter.GroupFailedResultsByUser. They then pass those same lookups to every
 * writer or document builder and clear them at the end. Static properties give the resource folder
 * next to the entry executable and image file names stamped with AppVersion.
 */
using mireza.Common;
using mireza.Migration.Core;
using MigraDoc.DocumentObjectModel;
using MigraDoc.Rendering;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace mireza.Migration.Report
{
    public class ReportGenerator
    {
        /// <summary>
        /// Set once by the static constructor before any member of the class is used, and returned
        /// unchanged by ResourceFileLocation.
        /// </summary>
        private static string resourceFileLocationBase;
        public ReportGenerator()
        {

        }

        static ReportGenerator()
        {
            // For an executable in C:\App this gives C:\App\ReportResourceFiles\, and the trailing
            // backslash lets a file name be appended directly.
            resourceFileLocationBase = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\ReportResourceFiles\";
        }

        public static string ResourceFileLocation
        {
            get
            {
                return resourceFileLocationBase;
            }
        }

        public static string CoverImage
        {
            get
            {
                // Returns a bare file name with no folder; with Version 5 and Release 2 it is
                // background_5_2.png.
                return @"background_" + AppVersion.Version + "_" + AppVersion.Release + ".png";
            }
        }

        public static string StatusImageSuccess
        {
            get
            {
                // Same pattern as CoverImage with the prefix Success_; the Warning, Failure and
                // Info names below differ only in the prefix.
                return "Success_" + AppVersion.Version + "_" + AppVersion.Release + ".png";
            }
        }

        public static string StatusImageWarning
        {
            get
            {
                return "Warning_" + AppVersion.Version + "_" + AppVersion.Release + ".png";
            }
        }

        public static string StatusImageFailure
        {
            get
            {
                return "Failure_" + AppVersion.Version + "_" + AppVersion.Release + ".png";
            }
        }

        public static string StatusImageInfo
        {
            get
            {
                return "Info_" + AppVersion.Version + "_" + AppVersion.Release + ".png";
            }
        }



        /// <summary>
        /// Full writes the summary file and one file per user, Total writes only the summary, and
        /// SingleIndividual or MultiIndividual write only the per-user files.
        /// </summary>
        public static void GenerateHtmlReports(Configuration configuration, string location, string domain, TotalStatistics totalStatistics, List<UserStatistics> userStatisticsList, List<ItemResultExport> exportResults,
        List<ItemResultImport> importResults, string averageExport, string averageImport,
        string runTime, string dateString, ReportType reportType)
        {
            Dictionary<string, List<ItemResultExport>> exportLookup = new Dictionary<string, List<ItemResultExport>>();
            Dictionary<string, List<ItemResultImport>> importLookup = new Dictionary<string, List<ItemResultImport>>();
            // The writers below receive these same two dictionary instances after this call.
            ReportWriter.GroupFailedResultsByUser(userStatisticsList, exportResults, importResults, exportLookup, importLookup);

            if(reportType==ReportType.Total || reportType==ReportType.Full)
            {
                // location is a path prefix, not a folder: C:\out\run with dateString X gives
                // C:\out\run_Report_X.html.
                using (MigrationReportWriter htmlGenerator = new MigrationReportWriter(String.Format(@"{0}_Report_{1}.html", location, dateString)))
                {
                    htmlGenerator.WriteFullReport(configuration, domain, totalStatistics, userStatisticsList, exportLookup, importLookup, averageExport, averageImport, runTime, location, dateString,reportType);
                }

            }
             

            // This empties the caller's own list, since it is the same object, and leaves the loop
            // below nothing to do, which is how Total skips the per-user files.
            if (reportType == ReportType.Total)
            {
                //Free up memory because we are not going to need it any more
                userStatisticsList.Clear();
                
            }
            //For very large migrations we need to limit the number of parallel executions that are carried out here... otherwise we run into out-of-memory issues...
            Parallel.ForEach(userStatisticsList, new ParallelOptions { MaxDegreeOfParallelism = 50 }, us =>
            {
                // A slash in the user id becomes a dash, so dom/user gives
                // {location}_UserReport_dom-user_{dateString}.html instead of a path with an extra
                // folder level.
                using (MigrationReportWriter htmlGenerator = new MigrationReportWriter(String.Format(@"{0}_UserReport_{1}_{2}.html", location, us.UserId.Replace('/', '-'), dateString)))
                {
                    htmlGenerator.WriteUserReport(configuration, domain, totalStatistics, us, exportLookup, importLookup, averageExport, averageImport, runTime, dateString);
                }
            });


            //Free up memory before we start working on the lookups again. 
            exportLookup.Clear();
            // Parallel.ForEach returns only after every user report is finished, so no writer is
            // still using the lookups when they are cleared.
            importLookup.Clear();

        }

        /// <summary>
        /// Writes the PDF summary and, when configuration.ProduceUserReports is true, one PDF per
        /// user, one after another rather than in parallel.
        /// </summary>
        public static void GenerateReports(Configuration configuration, string location, string domain, TotalStatistics totalStatistics, List<UserStatistics> userStatisticsList, List<ItemResultExport> exportResults, 
            List<ItemResultImport> importResults, string averageExport, string averageImport, 
            string runTime, string dateString)
        {
            //We clear the memory as much as possible before we call the migra doc to produce the documents...
            MemoryUtils.FlushMemory(true);
            // For improved ram utilization...
            Dictionary<string, List<ItemResultExport>> exportLookup = new Dictionary<string, List<ItemResultExport>>();
            Dictionary<string, List<ItemResultImport>> importLookup = new Dictionary<string, List<ItemResultImport>>();
            ReportWriter.GroupFailedResultsByUser(userStatisticsList, exportResults, importResults, exportLookup, importLookup);

            MemoryUtils.FlushMemory(true);

            string filePath;
            Document document;
            Document mainDocument = ReportDocumentBuilder.BuildFullReport(configuration, domain, totalStatistics, userStatisticsList, exportLookup, importLookup, averageExport, averageImport, runTime);
            // The true argument selects Unicode output. RenderDocument must run before PdfDocument
            // has pages to save.
            PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true, PdfSharp.Pdf.PdfFontEmbedding.Default) { Document = mainDocument };
            pdfRenderer.RenderDocument();

            filePath = String.Format(@"{0}_Report_{1}.pdf", location, dateString);
            pdfRenderer.PdfDocument.Save(filePath);

            // The rendered PDF is disposed and detached right after saving, so it can be released
            // before any user document is built.
            pdfRenderer.PdfDocument.Dispose();
            pdfRenderer.PdfDocument = null;

            MemoryUtils.FlushMemory(true);

            if (configuration.ProduceUserReports==true)
            {
                // Each user document is built, rendered, saved and disposed before the next user
                // starts.
                foreach (UserStatistics userStatistics in userStatisticsList)
                {
                    document = ReportDocumentBuilder.BuildUserReport(configuration, domain, exportLookup, importLookup, userStatistics);
                    PdfDocumentRenderer pdfRenderer2 = new PdfDocumentRenderer(true, PdfSharp.Pdf.PdfFontEmbedding.Default) { Document = document };
                    pdfRenderer2.RenderDocument();

                    // Uses the same naming as the HTML user report, with a .pdf extension.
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
