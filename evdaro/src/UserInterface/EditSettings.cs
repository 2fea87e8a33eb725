using System.Collections;
using System.Linq;
using System.Windows.Forms;

namespace evdaro.UserInterface
{
    /// <summary>
    /// A property grid over a settings object, or over each item of a collection of them; edits
    /// apply at once.
    /// </summary>
    public class EditSettings : Form
    {
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill };

        public EditSettings(object settings) : this(string.Empty, settings)
        {
        }

        public EditSettings(string title, object settings)
        {
            Text = title;
            Controls.Add(propertyGrid);
            if (settings is IEnumerable items && !(settings is string))
                propertyGrid.SelectedObjects = items.Cast<object>().ToArray();
            else
                propertyGrid.SelectedObject = settings;
        }
    }
}
