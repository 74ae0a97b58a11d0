using System;
using System.Windows.Forms;
using BelnoRel;
using BelnoRel.Serial;
using DTUSystem.Common;

namespace DTUSystem {
    /// <summary>
    /// Edits the program's options in place in a PropertyGrid; the caller saves them.
    /// </summary>
    public partial class FormOption : Form {
        public FormOption() {
            InitializeComponent();
        }

        public CDTUSystemOption DTUOption {
            get {
                return (CDTUSystemOption)pg.SelectedObject;
            }
            set {
                // The serial editor and the host list serve the options shown here.
                RSSerialEditor.Serial = value.SerialMeter;
                RSStringConverter.PropertyStringList = value.HostList.ToArray();
                pg.SelectedObject = value;
            }
        }

        private void btnOK_Click(object sender, EventArgs e) {
            this.Close();
        }
    }
}
