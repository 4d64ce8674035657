/*
 * Shows one name in a text block and cuts long names down to twelve characters plus an ellipsis.
 */
using System.Windows;
using System.Windows.Controls;

namespace PQTimelineTool
{
    /// <summary>
    /// Interaction logic for DirItem.xaml
    /// </summary>
    public partial class DirItem : UserControl
    {
        public DirItem(string name)
        {
            InitializeComponent();
            // The hiding Name property stores the text but does not set the element's own Name.
            Name = name;
            tb.Text=Name;
        }
        private string _name;
        public new string Name
        {
            get
            {
                if ( _name.Length>15)
                {
                    // A 20-character name becomes its first 12 characters plus "...", 15 in all.
                    return _name.Substring(0, 12) + "...";
                }
                return _name;
            }
            set
            {
                _name = value;
            }
        }
    }
}
