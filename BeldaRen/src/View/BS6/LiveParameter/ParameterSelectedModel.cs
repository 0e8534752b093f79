/*
 * Every setter here stores its new value and then calls NotifyPropertyChanged with that property's
 * name, which raises PropertyChanged so bound views re-read it. There is no equality check, so
 * assigning the same value again still raises the event. Sublist starts as an empty collection;
 * replacing it raises PropertyChanged, but items added to or removed from it never pass through
 * this class.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Torronix.Apis.Domain.Products;

namespace BeldaRen.View.BS6.LiveParameter
{
    using Node = Torronix.Apis.Domain.Products.Node;
    public class ParameterSelectedModel: INotifyPropertyChanged
    {
        private string description;
        private string parametersID;
        private string groupName;
        private string unit;
        private string values;
        private string keyName;
        private string eCUType;
        private Node nodeType;
        /// <summary>
        /// Both flags start false until a caller sets them.
        /// </summary>
        private bool selected;
        private bool isOBD;
        public string Description 
        { 
            get
            {
                return description;
            }
            set 
            {
                description = value;
                // The names are passed as string literals, so renaming a property without updating
                // its string would leave listeners watching a name that is never raised.
                NotifyPropertyChanged("Description");
            } 
        }
        public string ParametersID 
        {
            get
            {
                return parametersID;
            }
            set 
            {
                parametersID = value;
                NotifyPropertyChanged("ParametersID");
            } 
        }
        public string GroupName 
        {
            get
            {
                return groupName;
            }
            set 
            {
                groupName = value;
                NotifyPropertyChanged("GroupName");
            } 
        }
        public string Unit 
        {
            get
            {
                return unit;
            }
            set 
            {
                unit = value;
                NotifyPropertyChanged("Unit");
            } 
        }
        public string Values 
        {
            get
            {
                return values;
            }
            set 
            {
                values = value;
                NotifyPropertyChanged("Values");
            } 
        }
        public string KeyName 
        {
            get
            {
                return keyName;
            }
            set 
            {
                keyName = value;
                NotifyPropertyChanged("KeyName");
            } 
        }
        public string ECUType 
        {
            get
            {
                return eCUType;
            }
            set 
            {
                eCUType = value;
                NotifyPropertyChanged("ECUType");
            } 
        }
        public Node NodeType 
        {
            get
            {
                return nodeType;
            }
            set 
            {
                nodeType = value;
                NotifyPropertyChanged("NodeType");
            } 
        }
        public bool Selected
        {
            get
            {
                return selected;
            }
            set 
            {
                selected = value;
                NotifyPropertyChanged("Selected");
            } 
        }
        public bool IsOBD
        {
            get
            {
                return isOBD;
            }
            set 
            {
                isOBD = value;
                NotifyPropertyChanged("IsOBD");
            } 
        }
        /// <summary>
        /// Initialised here so Sublist is never null unless a caller assigns null.
        /// </summary>
        private ObservableCollection<SubListModel> sublist = new ObservableCollection<SubListModel>();
        public ObservableCollection<SubListModel> Sublist
        {
            get
            {
                return sublist;
            }
            set 
            {
                // Raising "Sublist" makes bindings switch to the new collection; without it they
                // would keep showing the old one.
                sublist = value;
                NotifyPropertyChanged("Sublist");
            } 
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When a setter calls this with no argument, the compiler fills in the calling member's
        /// name; the setters above always pass an explicit name instead.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            // The null-conditional call reads the handler once, so no event is raised and no error
            // occurs when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
