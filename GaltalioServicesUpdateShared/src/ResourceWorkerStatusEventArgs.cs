/*
 * Carries one status message for IResourceWorker.WorkerStatusCallback; the text can be replaced
 * after construction through the setter.
 */
using System;

namespace Galtalio.Services.Update.Shared
{
    public class ResourceWorkerStatusEventArgs : EventArgs
    {
        string statusText;

        public ResourceWorkerStatusEventArgs(string statusText)
        {
            this.statusText = statusText;
        }

        public string StatusText
        {
            get { return statusText; }
            set { statusText = value; }
        }
    }    
}
