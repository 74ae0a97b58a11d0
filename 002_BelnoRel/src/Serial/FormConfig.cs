using System;
using System.Windows.Forms;

namespace BelnoRel.Serial
{
    /// <summary>
    /// Edits the settings of a serial port in a PropertyGrid.
    /// </summary>
    public partial class FormConfig : Form
    {
        public FormConfig()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
