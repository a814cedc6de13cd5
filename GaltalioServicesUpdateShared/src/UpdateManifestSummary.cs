/*
 * Holds a download URL and a size, both as strings; the SizeMB property reads and writes the field
 * named size.
 */
namespace Galtalio.Services.Update.Shared
{
    public class UpdateManifestSummary
    {
        private string downloadURL;
        private string size; 

        public string DownloadURL
        {
          get { return downloadURL; }
          set { downloadURL = value; }
        }

        public string SizeMB
        {          
          get { return size; }
          set { size = value; }
        }
    }
}
