/*
 * Describes the attendance report to QuestPDF as one A4 page definition with 2 cm margins: a
 * centred title, the employee, the period, then one text line per record. Records are printed in
 * the order given, with no filtering or sorting. Callers pass them already limited to the period
 * and ordered, as the report test does.
 */
using System;
using System.Collections.Generic;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Timesheet_WinUI3
{
    /// <summary>
    /// The attendance report: the employee, the period and one line per shift.
    /// </summary>
    public class ReportDocument : IDocument
    {
        private readonly List<ReportRecord> records;
        private readonly string employeeName;
        private readonly DateTime startDate;
        private readonly DateTime endDate;

        public ReportDocument(List<ReportRecord> records, string employeeName, DateTime startDate, DateTime endDate)
        {
            this.records = records;
            this.employeeName = employeeName;
            this.startDate = startDate;
            this.endDate = endDate;
        }

        public void Compose(IDocumentContainer container)
        {
            // One page definition. The column's content runs on to further pages when it does not
            // fit, which the long-report test checks.
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(2, Unit.Centimetre);
                page.Content().Column(column =>
                {
                    column.Item()
                          .AlignCenter()
                          .Text("Attendance Report")
                          .FontSize(24).Bold();
                    column.Item()
                          .Text($"Employee: {employeeName}")
                          .FontSize(18);
                    // The dashes are literal, so 2 March 2026 prints as 03-02-2026.
                    column.Item()
                          .Text($"Period: {startDate:MM-dd-yyyy} to {endDate:MM-dd-yyyy}")
                          .FontSize(14);
                    // Times and hours print exactly as the strings read from the timesheet. An
                    // empty list leaves only the three heading lines.
                    foreach (ReportRecord record in records)
                    {
                        column.Item()
                              .Text($"Time In: {record.TimeIn}   Time Out: {record.TimeOut}   Hours Worked: {record.TimeWorked}")
                              .FontSize(12);
                    }
                });
            });
        }
    }
}
