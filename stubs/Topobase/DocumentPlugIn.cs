// Stand-in of the host's API: the base class of a document plug-in.
using Topobase.Data.Doc;
using Topobase.Forms.Events;

namespace Topobase.Forms
{
    public class DocumentPlugIn
    {
        /// <summary>
        /// The document the plug-in works on; the host hands it in.
        /// </summary>
        public Document Document { get; set; }

        /// <summary>
        /// The host's licence check. This stand-in has no licence server, so it always refuses.
        /// </summary>
        public virtual bool LicenseAvailable()
        {
            return false;
        }

        public virtual void OnInitToolBars(object sender, ToolBarsEventArgs e)
        {
        }
    }
}
