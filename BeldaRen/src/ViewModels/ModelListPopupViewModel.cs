using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace BeldaRen.ViewModels
{
    /// <summary>
    /// The models of the stored model list whose name contains the chosen model type, each with
    /// the id of its first sub-model.
    /// </summary>
    public class ModelListPopupViewModel : BaseViewModel
    {
        public ModelListPopupViewModel(string modelType)
        {
            var models = JsonConvert.DeserializeObject<AllModelsRoot>(Preferences.Get("ModelList", ""));
            ModelList = models?.results?
                .Where(x => x.name.IndexOf(modelType ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(x => new ModelNameClass
                {
                    id = x.id,
                    ModelName = x.name,
                    SubMadelId = x.sub_models?.FirstOrDefault()?.id ?? 0
                }).ToList() ?? new List<ModelNameClass>();
        }

        public List<ModelNameClass> ModelList { get; }
    }
}
