/*
 * Describes a review process by id, name, description and type, with all four fixed at
 * construction. It implements INotifyPropertyChanged so that subclasses can notify bindings
 * through RaisePropertyChanged. Its own properties are get-only and never raise the event.
 */
using System.ComponentModel;
namespace Talberen.Core.FinxServiceProxy.Data.Models
{    
    public class DataReviewProcess : INotifyPropertyChanged
    {
        private string processId;
        private string name;
        private string description;
        private DataReviewProcessEnum processType;

        public DataReviewProcess(string processId, string name, string description, DataReviewProcessEnum processType)
        {
            this.processId = processId;
            this.name = name;
            this.description = description;
            this.processType = processType;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        public string ProcessId
        {
            get { return processId; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Description
        {
            get { return description; }
        }

        public DataReviewProcessEnum ProcessType
        {
            get { return processType; }
        }

        /// <summary>
        /// Public, so any caller can raise the event for any property name; nothing happens when no
        /// handler is attached.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
           if (PropertyChanged != null)
           {
               PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
           }
        }
    }
}
