/*
 * Describes one node of a training plan. The node is a curriculum, activity or module with a name,
 * description, duration, URL and size, plus the XElement it was read from. Child nodes in SubItems
 * form a tree.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;
using Galtalio.Desktop.Data;
using Galtalio.Desktop.Utils;
using Galtalio.Desktop.Logging;
using EvroRo.Data;

namespace EvroRo
{
  internal class TrainingPlanItem
  {
    /// <summary>
    /// Curriculum is 0, so an item whose ItemType is never set counts as a Curriculum.
    /// </summary>
    public enum PlanItemType
    {
        Curriculum = 0,
        Activity,
        Module
    }

    public TrainingPlanItem()
    {
    }

    string _name = "";
    string _description = "";

    public string Name
    {
        get
        {
          // PadLeft(1) only changes an empty value, turning it into a single space. The setter
          // trims, so a name of only blanks reads back as " ", and setting null throws.
          return (_name.PadLeft(1,' '));
        }
        set
        {
            _name = value.Trim();
        }
    }

    public string Description
    {
      get { return (_description.PadLeft(1, ' ')); }
        set
        {
            _description = value.Trim();
        }
    }

    public PlanItemType ItemType { get; set; }

    public int Duration { get; set; }

    public string URL { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }

    public XElement Element { get; set; }

    public IList<TrainingPlanItem> SubItems { get; set; }
  }
}
