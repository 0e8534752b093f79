using System;
using System.Net.Http;
using System.Net.Http.Headers;
using BeldaRen.Interfaces;
using Xamarin.Forms;

namespace BeldaRen.Services
{
    /// <summary>
    /// Keeps guided-diagnostics data and server answers in the app's data folder.
    /// </summary>
    public static class GdService
    {
        /// <summary>
        /// Keeps a server answer as the day's log text file of that name, e.g.
        /// "JobCard.2024-03-05.log.look.txt", which IGdLocalFile.GetLogsData reads back.
        /// </summary>
        public static void CreateLogTextFile(string text, string name)
        {
            DependencyService.Get<IGdLocalFile>().SaveData(name + "." + DateTime.Now.ToString("yyyy-MM-dd") + ".log.look.txt", text);
        }

        /// <summary>
        /// Downloads the guided-diagnostics data (oem/get-gdauthor/) and stores it as the local GD
        /// data. Runs on its own thread, so it waits for each step.
        /// </summary>
        public static void GetGdauthorDataForLocalFile(string token)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromMinutes(45) })
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", token);
                var json = client.GetStringAsync(new ApiServices().BaseUrl + Constants.gdauthor).Result;
                DependencyService.Get<IGdLocalFile>().SaveGdData(json).Wait();
            }
        }
    }
}
