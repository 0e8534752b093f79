/*
 * Each property setter stores the new value and then raises PropertyChanged with that property's
 * name, so any bound view reads the fresh value. No setter compares old and new values, so
 * assigning an unchanged value still raises the event.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Torronix.Apis.Domain.Products;

namespace BeldaRen.View.BS6.TestRoutins.DPFRegeneration
{
    using Node = Torronix.Apis.Domain.Products.Node;
    public class ParameterClass : INotifyPropertyChanged
    {
        private string description;
        private string parametersID;
        private string unit;
        private string values;
        private string keyName;
        private string eCUType;
        private Node nodeType;
        private bool selected;

        /// <summary>
        /// The setters pass literal names, so renaming a property without changing its string
        /// leaves bindings listening for a name that is never raised.
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }
        public string ParametersID
        {
            get { return parametersID; }
            set
            {
                parametersID = value;
                NotifyPropertyChanged("ParametersID");
            }
        }
        public string Unit
        {
            get { return unit; }
            set
            {
                unit = value;
                NotifyPropertyChanged("Unit");
            }
        }
        public string Values
        {
            get { return values; }
            set
            {
                values = value;
                NotifyPropertyChanged("Values");
            }
        }
        public string KeyName
        {
            get { return keyName; }
            set
            {
                keyName = value;
                NotifyPropertyChanged("KeyName");
            }
        }
        public string ECUType
        {
            get { return eCUType; }
            set
            {
                eCUType = value;
                NotifyPropertyChanged("ECUType");
            }
        }
        public Node NodeType
        {
            get { return nodeType; }
            set
            {
                nodeType = value;
                NotifyPropertyChanged("NodeType");
            }
        }
        /// <summary>
        /// Selected follows the same pattern, so toggling it raises the event on every assignment,
        /// even when the value is the same.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                NotifyPropertyChanged("Selected");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName only fills the name when the argument is left out; then it is the
        /// calling member's name, for example "Selected" from inside that setter.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the null-conditional call skips the invoke, so setting
            // properties before any binding is attached does nothing beyond storing values.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
