/*
 * Manages the page's busy state around fault reading: one method sets the Working flag and status
 * text and then waits, two others clear both, and a predicate matches a model result by name
 * against the job card's vehicle model parent.
 */
using System;
using BeldaRen.Model.ServerModels;
using BeldaRen.ViewModels;
using BeldaRen.Views;
using Newtonsoft.Json;
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Faults;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using BeldaRen.Model.FaultM;
using System.Net.NetworkInformation;


namespace BeldaRen.View.FaultList
{
    public partial class FaultListPage : BasePage
    {
        async void StartFaultFetch()
        {
            Working=true;
            WorkingStatusText = "Reading faults ...";
            // The 3.5-second wait starts after the busy state is shown, and because the method is
            // async void, callers cannot await it.
            await Task.Delay(3500);
        }

        bool FindModel(BeldaRen.ViewModels.AllModelResult x)
        {
            // Uses exact, case-sensitive string equality.
            return x.name == jobCardSession.vehicle_model.parent.name;
        }

        async void FetchEmsFaults()
        {
            Working = false;
            WorkingStatusText = "";
        }

        async void FetchTgw2Faults()
        {
            Working = false;
            WorkingStatusText = "";
        }
    }
}
