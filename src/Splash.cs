using System.Windows.Forms;
using System.Resources;

namespace ElvaNor {
	/// <summary>
	/// Splash screen
	/// </summary>
	public partial class Splash : System.Windows.Forms.Form {
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel panel2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// creates the splash screen
		/// </summary>
		public Splash() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Managed components are released only on an explicit Dispose, not from the finalizer.
			if( disposing ) {
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// The base form must always run its own cleanup, even when components is null.
			base.Dispose( disposing );
		}
	}
}
