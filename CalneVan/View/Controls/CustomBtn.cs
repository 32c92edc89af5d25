/*
 * A plain Button subclass that adds no behaviour; it only creates an empty component container
 * when built and disposes it when the control is disposed with disposing true.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace CalneVan.View.Controls
{
    public class CustomBtn : Button
    {
        private IContainer components;

        public CustomBtn()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
