/*
 * Runs one report job in a window: the constructor hands the six command-line arguments, the
 * label, the OK button and the form to the transformer, and loading enables timer1, whose ticks
 * call doOperation.
 */
using System;
using System.Windows.Forms;

namespace XMLTransformer
{
    public partial class Form1 : Form
    {
        private clsTransformer objTransformer;

        // args: XSL, DCR, output .html, report name, developer (0/1), from AutoDCR (0/1).
        public Form1(string[] args)
        {
            InitializeComponent();
            // At least six arguments are required; the last two go through Convert.ToInt32, so
            // non-numeric flags throw here.
            objTransformer = new clsTransformer(args[0], args[1], args[2], args[3], Convert.ToInt32(args[4]), Convert.ToInt32(args[5]));
            objTransformer.setControls(lblMsg, btnOk, this);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // This class never disables timer1. It is internal, so other code in the assembly can
            // stop it.
            timer1.Enabled = true;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            objTransformer.doOperation();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
