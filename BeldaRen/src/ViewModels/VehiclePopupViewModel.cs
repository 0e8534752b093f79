using System.Collections.Generic;
using System.Linq;
using BeldaRen.Model.ServerModels;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace BeldaRen.ViewModels
{
    /// <summary>
    /// The vehicle models of the stored model list, for the first step of a new job card.
    /// </summary>
    public class VehiclePopupViewModel : BaseViewModel
    {
        public VehiclePopupViewModel()
        {
            var models = JsonConvert.DeserializeObject<AllModelsRoot>(Preferences.Get("ModelList", ""));
            ModelList = models?.results?.Select(x => new VehiclePopModel { ModelName = x.name }).ToList() ?? new List<VehiclePopModel>();
        }

        public List<VehiclePopModel> ModelList { get; }
    }
}
