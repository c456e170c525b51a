/*
 * Tests the attendance report end to end against the bucket named by the B2 environment variables.
 * A timesheet is uploaded, read back through AttendanceReport.LoadCsvFromB2Async, filtered and
 * ordered as the report page does, rendered to a PDF, and the PDF's words are read back with
 * PdfPig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QuestPDF.Fluent;
using UglyToad.PdfPig;
using Xunit;

namespace Timesheet_WinUI3.Tests
{
    /// <summary>
    /// xUnit runs tests that share a collection one at a time, never in parallel.
    /// </summary>
    [Collection("storage")]
    public class AttendanceReportTests
    {
        [Fact]
        public async Task ReportHoldsTheEmployeeAndTheShiftsOfThePeriod()
        {
            var b2 = new B2StorageService();
            // A fresh Guid gives each run its own object.
            string key = "Acme_Tools_12345/Evrazo/Timesheetdata/ts/" + Guid.NewGuid() + ".csv";
            // Mixed CRLF and LF endings and out-of-order dates test the loader's splitting and the
            // sort. 3/1 lies outside the period.
            await b2.UploadTextAsync(
                "TimeIn,TimeOut,TimeWorked\r\n" +
                "3/1/2026 07:00 AM,3/1/2026 03:00 PM,8.00\r\n" +
                "3/3/2026 09:15 AM,3/3/2026 05:45 PM,8.50\n" +
                "3/2/2026 08:00 AM,3/2/2026 12:20 PM,4.33\n", key);

            // As AttendanceReport's constructor and OnGenerateReportClick do.
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
            // Both ends of the range are included, so the 3/2 and 3/3 shifts stay and the 3/1
            // shift is dropped.
            DateTime startDate = new DateTime(2026, 3, 2);
            DateTime endDate = new DateTime(2026, 3, 3);
            var records = (await AttendanceReport.LoadCsvFromB2Async(b2, key))
                .Where(r => r.Date.Date >= startDate.Date && r.Date.Date <= endDate.Date)
                .OrderBy(r => r.Date)
                .ToList();
            string pdfPath = Path.Combine(Directory.CreateTempSubdirectory("report").FullName, "attendanceReport.pdf");
            new ReportDocument(records, "Ann", startDate, endDate).GeneratePdf(pdfPath);

            using var pdf = PdfDocument.Open(pdfPath);
            // Words are joined with spaces, so a value such as 3/2/2026 08:00 AM matches as long
            // as the words come out in reading order.
            string text = string.Join(" ", pdf.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
            Assert.Contains("Ann", text);
            foreach (string value in new[] { "3/2/2026 08:00 AM", "3/2/2026 12:20 PM", "4.33", "3/3/2026 09:15 AM", "3/3/2026 05:45 PM", "8.50" })
            {
                Assert.Contains(value, text);
            }
            // The 3/2 shift was uploaded after the 3/3 one, yet it must print first.
            Assert.True(text.IndexOf("08:00 AM") < text.IndexOf("09:15 AM"));
            // The period heading prints dates with dashes, so 3/1/2026 could only come from the
            // excluded shift.
            Assert.DoesNotContain("3/1/2026", text);
        }

        [Fact]
        public async Task MissingTimesheetGivesNoRecords()
        {
            // DownloadTextAsync gives null for an absent key, and the loader must turn that into
            // an empty list.
            Assert.Empty(await AttendanceReport.LoadCsvFromB2Async(new B2StorageService(), "Acme_Tools_12345/Evrazo/Timesheetdata/ts/Nobody.csv"));
        }

        [Fact]
        public void LongReportRunsOnToMorePages()
        {
            QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
            // Eighty lines at 12 pt plus the headings cannot fit on one A4 page. The last record,
            // in 79, must land on the final page.
            var records = Enumerable.Range(0, 80)
                .Select(i => new ReportRecord { Date = new DateTime(2026, 1, 1).AddDays(i), TimeIn = "in " + i, TimeOut = "out " + i, TimeWorked = "8.00" })
                .ToList();
            string pdfPath = Path.Combine(Directory.CreateTempSubdirectory("report").FullName, "attendanceReport.pdf");
            new ReportDocument(records, "Ann", new DateTime(2026, 1, 1), new DateTime(2026, 3, 21)).GeneratePdf(pdfPath);

            using var pdf = PdfDocument.Open(pdfPath);
            Assert.True(pdf.NumberOfPages > 1);
            Assert.Contains("in 79", string.Join(" ", pdf.GetPages().Last().GetWords().Select(w => w.Text)));
        }
    }
}
