/*
 * Positions a save button from layout values read out of the IAdminDockable SaveButton node of a
 * localization XML document, keeping it a fixed distance above the bottom edge of its parent.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace Galtalio.Desktop.Utils
{
    public static class AdminDockableHelper
    {
        public static void AdjustSaveButton(XmlDocument localxml, Control button, int parentheight)
        {
            XmlNode saveButtonNode;
            saveButtonNode = localxml.SelectSingleNode("Toc/IAdminDockable/SaveButton");
            button.Left = Convert.ToInt32(saveButtonNode.Attributes["Left"].Value);
            button.Height = Convert.ToInt32(saveButtonNode.Attributes["Height"].Value);
            button.Width = Convert.ToInt32(saveButtonNode.Attributes["Width"].Value);
            // Top is measured up from the parent's bottom edge. With parentheight 400, Height 30
            // and Bottom 10, Top becomes 360. Height must be assigned first because this line
            // reads it back.
            button.Top = parentheight - button.Height - Convert.ToInt32(saveButtonNode.Attributes["Bottom"].Value);
        }
    }
}
