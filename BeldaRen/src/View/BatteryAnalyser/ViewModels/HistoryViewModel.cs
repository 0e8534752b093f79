/*
 * Loads the battery analyser history for the current session from the server when the page model
 * is built and shows it as a list; choosing an entry opens its detail page with the job card.
 */
using BeldaRen.Model.ServerModels;
using BeldaRen.Services;
using BeldaRen.ViewModels;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Windows.Input;
using BeldaRen.Model;
using Acr.UserDialogs;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    public class HistoryViewModel : BaseViewModel
    {
        ApiServices apiServices;
         JobCardSession jobcard;

        public HistoryViewModel(Page page, JobCardSession jobCardSession) : base(page)
        {
            jobcard = jobCardSession;
            apiServices = new ApiServices();
            // GetHistoryData is async void, so the constructor returns before the data arrives;
            // HistoryList is filled later and the view updates through the property change.
            GetHistoryData();
        }
        
        ObservableCollection<HistoryModel> mHistoryList;
        public ObservableCollection<HistoryModel> HistoryList
        {
            get { return mHistoryList; }
            set
            {
                mHistoryList = value;
                OnPropertyChanged("HistoryList");
            }
        }

        public ICommand ItemSelectionCommand
        {
            get
            {
                return new Command(async (object arg) =>
                {
                    try
                    {
                        using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                        {
                            await Task.Delay(100);
                            // The "as" cast gives null for an argument of any other type, and that
                            // null is passed on to the detail page; errors during navigation are
                            // swallowed without a message.
                            var history = arg as HistoryModel;
                            await page.Navigation.PushAsync(new HistoryDetailPage(jobcard, history));
                        }
                    }
                    catch (Exception t)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// async void: any failure is caught and shown to the user in an alert, and the
        /// list stays unset.
        /// </summary>
        public async void GetHistoryData()
        {
            // The loading overlay wraps the try block, so it closes on success and on failure
            // alike.
            using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
            {
                try
                {
                    await Task.Delay(200);
                    BAHistoryModel response = await apiServices.GetBAHistory(App.SessionId);
                    // The comparison is exact and case-sensitive; any other message is shown to
                    // the user as it is.
                    if (response.message == "success")
                    {
                        // Empty or null results only show an alert, and HistoryList keeps its
                        // previous value, which is null on first load.
                        if (response.results != null && response.results.Any())
                        {
                            HistoryList = new ObservableCollection<HistoryModel>(response.results);
                        }
                        else
                        {
                            UserDialogs.Instance.Alert("No record found", "Alert!", "Ok");
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.Alert(response.message, "Alert!", "Ok");
                    }
                }
                catch (Exception t)
                {
                    // The exception text is appended to the fixed message, so the user sees the
                    // cause of the failure.
                    UserDialogs.Instance.Alert("Unable to load history. " + t.Message, "Alert!", "Ok");
                }
            }
        }
    }
}
