/*
 * Lets the user pick battery parameters from a list loaded from local storage and passes the
 * picked items on to the value page. The list is read once in the constructor, deserialized and
 * held as both ParameterList and StaticParameterList. The select commands set the Selected flag on
 * items of both, and Continue copies the selected items of ParameterList into a new collection for
 * the next page.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using BeldaRen.Model;
using BeldaRen.Interfaces;
using Newtonsoft.Json;
using Acr.UserDialogs;
using BeldaRen.ViewModels;
using BeldaRen.Model.ServerModels;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    public class VehicleParaViewModel : BaseViewModel
    {
        /// <summary>
        /// Only handed on to VehicleParaValuePage when continuing. Nothing else here reads it.
        /// </summary>
        public JobCardSession jobcard;

        #region -------------Constructor---------
        public VehicleParaViewModel(JobCardSession jobCardSession,Page page) : base(page)
        {
            jobcard = jobCardSession;
            GetParameterList();
        }
        #endregion

        #region---------Public Property------- 
        ObservableCollection<VehicleParaModel> mParameterList;
        public ObservableCollection<VehicleParaModel> ParameterList
        {
            get
            {
                return mParameterList;
            }
            set
            {
                mParameterList = value;
                OnPropertyChanged("ParameterList");
            }
        }

       
        /// <summary>
        /// SelectParameterCommand copies each toggle into this list by id, and the select-all
        /// command sets it too. Right after loading, both properties refer to the same collection.
        /// </summary>
        ObservableCollection<VehicleParaModel> mStaticParameterList;
        public ObservableCollection<VehicleParaModel> StaticParameterList
        {
            get
            {
                return mStaticParameterList;
            }
            set
            {
                mStaticParameterList = value;
                OnPropertyChanged("StaticParameterList");
            }
        }

        /// <summary>
        /// The label is also the state. While it contains "Select All", the next tap selects
        /// everything.
        /// </summary>
        string mSelectAlltext = "Select All";
        public string SelectAlltext
        {
            get
            {
                return mSelectAlltext;
            }
            set
            {
                mSelectAlltext = value;
                OnPropertyChanged("SelectAlltext");
            }
        }

        string _search_key;
        public string search_key { get => _search_key; set { _search_key = value; OnPropertyChanged("search_key"); } }


        #endregion

        #region-------Command-------
       
        public ICommand ContinueCommand
        {
            get
            {
                return new Command(async () => 
                {
                    try
                    {
                        // Continuing needs at least one selected item. The new collection holds
                        // the same item objects, so the value page writes its readings into these
                        // items.
                        if (ParameterList != null && ParameterList.Any(x => x.Selected))
                        {
                            var tempParaList = ParameterList.Where(x => x.Selected).ToList();
                            await page.Navigation.PushAsync(new VehicleParaValuePage(jobcard, new ObservableCollection<VehicleParaModel>(tempParaList)));
                        }
                        else
                        {
                            
                            UserDialogs.Instance.Alert("Please select any parameter", "Alert", "OK");
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        public ICommand SelectAllParameterCommand
        {
            get
            {
                return new Command(() =>
                {
                    try
                    {
                        if (ParameterList == null || StaticParameterList == null)
                            return;
                        // Every item in both lists is set, and the label flips so that the next
                        // tap does the opposite.
                        if (SelectAlltext.Contains("Select All"))
                        {
                            SelectAlltext = "Select None";
                            foreach (var item in ParameterList)
                            {
                                item.Selected = true;
                            }
                            foreach (var item in StaticParameterList)
                            {
                                item.Selected = true;
                            }
                        }
                        else
                        {
                            SelectAlltext = "Select All";
                            foreach (var item in ParameterList)
                            {
                                item.Selected = false;
                            }
                            foreach (var item in StaticParameterList)
                            {
                                item.Selected = false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        public ICommand SelectParameterCommand
        {
            get
            {
                return new Command<object>((arg) =>
                {
                    try
                    {
                        // The tapped item comes in as the argument, and an argument of any other
                        // type is ignored.
                        if (arg is VehicleParaModel selected)
                        {
                            selected.Selected = !selected.Selected;
                            // The first item with the same id gets the same flag. While both
                            // properties hold one collection, this finds the tapped item itself
                            // and writes the value it already has.
                            StaticParameterList.FirstOrDefault(x => x.id == selected.id).Selected = selected.Selected;
                        }
                    }
                    catch (Exception)
                    {
                    }

                });
            }
        }
        #endregion
        void GetParameterList()
        {
            try
            {
                // Both lists start as one shared collection instance, so they stay null when there
                // is no saved data, and the commands then have nothing to act on.
                var data = DependencyService.Get<ISaveLocalData>().GetData("VehicleParameters_LocalList");
                if (!string.IsNullOrEmpty(data))
                {
                    // The stored text is JSON holding a results array of parameter items.
                    var list = JsonConvert.DeserializeObject<VehicleParaRootModel>(data);
                    if (list != null && list.results.Any())
                    {
                        StaticParameterList = ParameterList = new ObservableCollection<VehicleParaModel>(list.results);
                    }
                }
            }
            catch (Exception)
            {
                // A deserialization error or a null results field also ends here, so both lists
                // stay null and the alert is shown.
                UserDialogs.Instance.Alert("Unable to load the saved parameters", "Alert", "OK");
            }
        }

    }
}
