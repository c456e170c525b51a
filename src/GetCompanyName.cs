/*
 * Reads a company name, either as the whole text of a local file or from the first data row of CSV
 * text, where a quoted field may hold commas.
 */
using System;
using System.IO;
using System.Net.Http;

namespace Timesheet_WinUI3
{
    public class GetCompanyNameLocal
    {
        public GetCompanyNameLocal()
        {
        }

        public static string CompanyNameFromFile(string cNameFilePath)
        {
            // Returns the file's entire text unchanged, with no trimming, and File.ReadAllText
            // throws if the file is missing.
            string content = File.ReadAllText(cNameFilePath);
            return content;
        }
    }


    public static class GetCompanyName
    {
        public static string CompanyNameFromContent(string csvContent)
        {
            string[] lines = csvContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Fewer than two non-blank lines means there is only a header or nothing at all, so no
            // name can be read.
            if (lines.Length <= 1)
            {
                return string.Empty;
            }

            // A name holding a comma is stored quoted, with any quote in it doubled
            if (lines[1].StartsWith('"'))
                return System.Text.RegularExpressions.Regex.Match(lines[1], "^\"((?:[^\"]|\"\")*)\"").Groups[1].Value.Replace("\"\"", "\"");

            // An unquoted name ends at the first comma, so a row x,y gives x, while the quoted row
            // "a, ""b""",z above gives a, "b".
            string[] fields = lines[1].Split(',');
            return fields[0];
        }
    }
}
