using BeldaRen.Model.FanSpeedTest_OBDII;

namespace BeldaRen.ViewModels.BS6.TestRoutineViewmodel.FanSpeedTest_OBDII
{
    /// <summary>
    /// State of the fan speed test (OBD-II) page: the values of the running test and whether its
    /// gauge is shown.
    /// </summary>
    public class FanSpeedTest_OBDII_ViewModel : BaseViewModel
    {
        private bool showGuage;

        public FanSpeedTestRoutineOutput _ParameterModel { get; } = new FanSpeedTestRoutineOutput();

        public bool ShowGuage
        {
            get => showGuage;
            set
            {
                showGuage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Takes the latest values of the test.
        /// </summary>
        public void UpdateParameter(Value value)
        {
            _ParameterModel.Value = value;
            OnPropertyChanged(nameof(_ParameterModel));
        }
    }
}
