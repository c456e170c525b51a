using Amazon.Runtime.Internal;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.UI.Xaml;
using System.Linq;
using Windows.ApplicationModel.Email;
using Windows.Services.Maps;
using System.Security.Cryptography;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;


// Define a class to represent each line in the CSV file
namespace Timesheet_WinUI3
{
    /// <summary>
    /// Typed form of a row: balances are doubles here, while Datet stays text.
    /// </summary>
    public class UserProfile
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Datet { get; set; } = string.Empty;


        // some additional properties from the file
        public double PaidTimeoff { get; set; }
        public double SickTimeoff { get; set; }
        public double NewPto { get; set; }
        public double NewSto { get; set; }
    }
}
