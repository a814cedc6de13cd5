using System;

namespace EvroRo.Update.Client
{
    /// <summary>
    /// Installation status EventArgs
    /// </summary>
    public class InstallationStatusEventArgs : EventArgs
    {
        #region Variables & Properties
        private InstallationCallbackStatus status;

        /// <summary>
        /// Current Status
        /// </summary>
        public InstallationCallbackStatus Status
        {
            set { this.status = value; }
            get { return this.status; }
        }

        private string text;

        /// <summary>
        /// Detail message about current status
        /// </summary>
        public string Text
        {
            set { this.text = value; }
            get { return this.text; }
        }

        /// <summary>
        /// Null means no percentage applies to this stage. Neither constructor sets it, so it stays
        /// null until assigned through Progress.
        /// </summary>
        private int? progress;

        /// <summary>
        /// Pecent complete of current step (if applicable), [0,100]
        /// </summary>
        public int? Progress
        {
            // No range check here, so values outside [0,100] are stored as given.
            set { this.progress = value; }
            get { return this.progress; }
        }
        #endregion
        #region Constructor(s)

        /// <summary>
        /// Create Instance of InstallationStatusEventArgs
        /// </summary>
        /// <param name="status">Current Status of Install</param>
        public InstallationStatusEventArgs(InstallationCallbackStatus status)
        {
            // Text and Progress stay null when this constructor is used alone.
            this.status = status;
        }

        /// <summary>
        /// Constructor to Instanciate InstallationStatusEventArgs 
        /// </summary>
        /// <param name="status">Current Status of Install</param>
        /// <param name="text">Extended info about current status</param>
        public InstallationStatusEventArgs(InstallationCallbackStatus status, string text)
            : this(status)
        {
            // Status has already been set by the chained constructor.
            this.text = text;
        }
        #endregion
    }
}
