/*
 * Shows one saved history record and prints it: PrintCommand turns the record's precondition and
 * pid_info rows into StepPid entries and passes them, with the record and the job card, to
 * PdfReport.
 */
using BeldaRen.Model;
using BeldaRen.Model.ServerModels;
using BeldaRen.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using BeldaRen.PdfReport;
using System.Linq;
using System.Collections.ObjectModel;
using Acr.UserDialogs;

namespace BeldaRen.View.BatteryAnalyser.ViewModels
{
    public class HistoryDetailViewModel : BaseViewModel
    {
        JobCardSession jobcard;
        public HistoryDetailViewModel(Page page, JobCardSession jobCardSession, HistoryModel SelectedHistory) : base(page)
        {
            jobcard = jobCardSession;
            // Goes through the property setter, so the bound view is notified of the record.
            this.SelectedHistory = SelectedHistory;
        }

        HistoryModel  mSelectedHistory;
        public HistoryModel SelectedHistory
        {
            get { return mSelectedHistory; }
            set
            {
                mSelectedHistory = value;
                OnPropertyChanged("SelectedHistory");
            }
        }

        public ICommand PrintCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        using (UserDialogs.Instance.Loading("Loading...", null, null, true, MaskType.Black))
                        {
                            await Task.Delay(100);
                            var preConditionList = new ObservableCollection<StepPid>();
                            // A null or empty precondition list leaves an empty collection rather
                            // than null, so the report always gets both collections.
                            if (SelectedHistory.precondition != null && SelectedHistory.precondition.Any())
                            {
                                foreach(var item in SelectedHistory.precondition)
                                {
                                    // Only the description, value and status image are filled; a
                                    // status of exactly "Ok" maps to ic_true.png, and any other
                                    // value, null included, maps to ic_false.png.
                                    preConditionList.Add(new StepPid
                                    {
                                        description = item.parameter,
                                        current_value = item.vehicle_value,
                                        statusImage = item.status == "Ok" ? "ic_true.png" : "ic_false.png"
                                    });
                                }
                            }
                            var pidInfoList = new ObservableCollection<StepPid>();
                           // The PID rows follow the same rules as the precondition rows above.
                           if(SelectedHistory.pid_info!=null && SelectedHistory.pid_info.Any())
                            {
                                foreach(var item in SelectedHistory.pid_info)
                                {
                                    pidInfoList.Add(new StepPid
                                    {
                                        description = item.parameter,
                                        current_value=item.vehicle_value,
                                        statusImage=item.status == "Ok" ? "ic_true.png" : "ic_false.png"
                                    });
                                }
                            }
                            PdfReport.PdfReport pdfReport = new PdfReport.PdfReport(SelectedHistory, jobcard, preConditionList, pidInfoList);
                            await pdfReport.CreateReport();
                        }
                    }
                    catch (Exception p)
                    {
                        // Any failure, including a null SelectedHistory, ends in this alert, and
                        // the loading overlay has already been closed by the using block.
                        await UserDialogs.Instance.AlertAsync("Failed to generate PDF report", "Alert!");
                    }
                });
            }
        }
    }
}
