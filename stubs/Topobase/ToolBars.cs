// Stand-in of the host's API: the toolbars that the host hands to its plug-ins, with their buttons.
using System;
using System.Collections.Generic;

namespace Topobase.Forms
{
    public class ToolBarButton
    {
        public event EventHandler Click;

        public string Image { get; set; }
        public string ToolTip { get; set; }

        /// <summary>
        /// The host calls this when the user clicks the button.
        /// </summary>
        public void PerformClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }

    public class ToolBarButtonCollection : List<ToolBarButton>
    {
        public void Add(ToolBarButton button, string image, string toolTip)
        {
            button.Image = image;
            button.ToolTip = toolTip;
            Add(button);
        }
    }

    public class ToolBar
    {
        private readonly ToolBarButtonCollection m_buttons = new ToolBarButtonCollection();

        public ToolBar(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public ToolBarButtonCollection Buttons
        {
            get { return m_buttons; }
        }
    }

    public class ToolBarCollection : List<ToolBar>
    {
        /// <summary>
        /// The toolbar of that name, or null.
        /// </summary>
        public ToolBar Item(string name)
        {
            foreach (ToolBar oToolBar in this)
            {
                if (oToolBar.Name == name)
                {
                    return oToolBar;
                }
            }
            return null;
        }
    }
}

namespace Topobase.Forms.Events
{
    public class ToolBarsEventArgs : EventArgs
    {
        private readonly ToolBarCollection m_toolBars = new ToolBarCollection();

        public ToolBarCollection ToolBars
        {
            get { return m_toolBars; }
        }
    }
}
