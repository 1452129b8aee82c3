/*
 * Localizes the VectorDraw pen assignment dialog into French by subclassing it. The constructor
 * first runs InitializeComponent, which moves and resizes the inherited controls and gives them
 * captions. It then reassigns the captions of the form, labels and buttons. Dispose releases the
 * components container before handing off to the base dialog.
 */
using System.Windows.Forms;

namespace vdFormsRes
{
	/// <summary>
	/// A form to assign pens
	/// </summary>
	public class frmPenAsigment :VectorDraw.Professional.Dialogs.frmPenAsigment
	{
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Constructor of the Form
        /// </summary>
		public frmPenAsigment()
		{
			// Has to run before the caption assignments below, because the layout code also writes
			// captions and the later assignments win.
			InitializeComponent();
            this.Text = "Affectation de plumes";
            this.label1.Text = "Couleur:";
            this.label2.Text = "Épaisseur";
            this.label3.Text = "Indice couleur / Épaisseur en mm";
            this.label4.Text = " mm";
            this.butOk.Text = "OK";
            this.butCancel.Text = "Annuler";
		}
		/// <summary>
		/// Free up resources..
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            ((System.ComponentModel.ISupportInitialize)(this.picColor)).BeginInit();
            this.SuspendLayout();
            // 
            // butCancel
            // 
            this.butCancel.Location = new System.Drawing.Point(239, 142);
            this.butCancel.Size = new System.Drawing.Size(65, 25);
            this.butCancel.Text = "Annuler";
            // 
            // butOk
            // 
            this.butOk.Location = new System.Drawing.Point(168, 142);
            // 
            // picColor
            // 
            this.picColor.Location = new System.Drawing.Point(200, 19);
            // 
            // label1
            // 
            this.label1.Size = new System.Drawing.Size(61, 17);
            this.label1.Text = "Couleur:";
            // 
            // label2
            // 
            this.label2.Size = new System.Drawing.Size(71, 17);
            this.label2.Text = "Épaisseur";
            // 
            // textWidth
            // 
            this.textWidth.Location = new System.Drawing.Point(203, 59);
            // 
            // label3
            // 
            this.label3.Size = new System.Drawing.Size(165, 13);
            this.label3.Text = "Indice couleur / Épaisseur en mm";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(273, 64);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(272, 62);
            // 
            // frmPenAsigment
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(310, 178);
            this.Name = "frmPenAsigment";
            this.Text = "Affectation de plumes";
            ((System.ComponentModel.ISupportInitialize)(this.picColor)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion
	}
}
