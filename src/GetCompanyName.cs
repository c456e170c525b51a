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
            string content = File.ReadAllText(cNameFilePath);
            return content;
        }
    }


    public static class GetCompanyName
    {
        public static string CompanyNameFromContent(string csvContent)
        {
            string[] lines = csvContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length <= 1)
            {
                return string.Empty;
            }

            string[] fields = lines[1].Split(',');
            return fields[0];
        }
    }
}
