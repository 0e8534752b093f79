/*
 * Each setter stores the new value in its backing field and then calls NotifyPropertyChanged,
 * which raises PropertyChanged with that property's name so a bound view reads the value again.
 * Notification fires on every assignment, even when the value has not changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BeldaRen.View.BS6.TestRoutins.CylinderBalancing
{
    public class CylinderBalancingResultVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults fall from 120 to 20 in steps of 20.
        /// </summary>
        double cylinderOne = 120;

        public double CylinderOne
        {
            get { return cylinderOne; }
            set
            {
                cylinderOne = value;
                // No name is passed, so CallerMemberName fills in "CylinderOne" from this setter.
                NotifyPropertyChanged();
            }
        }

        double cylinderTwo = 100;

        public double CylinderTwo
        {
            get { return cylinderTwo; }
            // The passed string must match the property name exactly, or bindings to it are not
            // refreshed; the same holds for the setters below.
            set { cylinderTwo = value; NotifyPropertyChanged("CylinderTwo"); }
        }

        double cylinderThree = 80;

        public double CylinderThree
        {
            get { return cylinderThree; }
            set { cylinderThree = value; NotifyPropertyChanged("CylinderThree"); }
        }

        double cylinderFour = 60;

        public double CylinderFour
        {
            get { return cylinderFour; }
            set { cylinderFour = value; NotifyPropertyChanged("CylinderFour"); }
        }

        double cylinderFive = 40;

        public double CylinderFive
        {
            get { return cylinderFive; }
            set { cylinderFive = value; NotifyPropertyChanged("CylinderFive"); }
        }

        double cylinderSix = 20;

        public double CylinderSix
        {
            get { return cylinderSix; }
            set { cylinderSix = value; NotifyPropertyChanged("CylinderSix"); }
        }
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName ="")
        {
            // The null-conditional call skips raising the event when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
