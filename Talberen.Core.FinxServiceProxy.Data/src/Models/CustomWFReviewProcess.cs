/*
 * Extends DataReviewProcess with a data library path, a default-library flag, a dummy flag and an
 * IsMostRecent flag that raises change notifications. The second constructor chains to the first
 * with an empty path and a false default flag, then sets the dummy flag. The first constructor
 * leaves the dummy flag false. Only IsMostRecent is writable.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public class CustomWFReviewProcess : DataReviewProcess
    {
        private bool isDummyCustomProcess = false;
        private string dataLibraryPath = string.Empty;
        private bool defaultDataFileLibrary = false;
        private bool isMostRecent = false;

        public CustomWFReviewProcess(string processId, string name, string description, string dataLibraryPath, bool defaultDataFileLibrary, DataReviewProcessEnum processType)
            : base(processId, name, description, processType)
        {
            this.dataLibraryPath = dataLibraryPath;
            this.defaultDataFileLibrary = defaultDataFileLibrary;
        }

        public CustomWFReviewProcess(string processId, string name, string description, DataReviewProcessEnum processType, bool isDummyCustomProcess)
            : this(processId, name, description, string.Empty, false, processType)
        {
            this.isDummyCustomProcess = isDummyCustomProcess;
        }

        public string DataLibraryPath
        {
            get { return dataLibraryPath; }
        }

        public bool DefaultDataFileLibrary
        {
            get { return defaultDataFileLibrary; } 
        }

        public bool IsDummyCustomProcess
        {
            get { return isDummyCustomProcess; }
        }

        public bool IsMostRecent
        {
            get
            {
                return isMostRecent;
            }
            set
            {
                // The field is updated before the event is raised, so handlers that read
                // IsMostRecent see the new value. The event fires on every set, even when the
                // value does not change.
                isMostRecent = value;
                RaisePropertyChanged("IsMostRecent");
            }
        }
    }
}
