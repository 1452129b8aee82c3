/*
 * Localizes the VectorDraw print manager dialog into French. The constructor runs
 * InitializeComponent, which repositions and resizes the inherited controls, attaches English
 * tooltips through formToolTip, and subscribes frmPrintManager_Load to the Load event. When the
 * form loads, that handler assigns French captions to the window, group boxes, labels, radio
 * buttons, check boxes and buttons. Dispose releases the components container, then defers to the
 * base dialog.
 */
using System;
using System.Windows.Forms;

namespace vdFormsRes
{
	/// <summary>
	/// Summary description for frmPrintManager.
	/// </summary>
	public class frmPrintManager :VectorDraw.Professional.Dialogs.frmPrintManager 
	{
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Constuctor of frmPrintManager
        /// </summary>
		public frmPrintManager()
		{
			InitializeComponent();			
		}

		/// <summary>
		/// Runs on Load, after construction and before the form is first shown, so the captions it
		/// writes replace any text set earlier, including by InitializeComponent. It only fires
		/// because InitializeComponent subscribes it.
		/// </summary>
		private void frmPrintManager_Load(object sender, System.EventArgs e)
		{
			this.Text = "Gestion d’impression";
			this.groupBox3.Text = "Marges d’impression";
			radiomm.Text = "mm";
			radioinches.Text = "pouces";
			label3.Text = "Haut:";
			label5.Text = "Bas:";
			label4.Text = "Gauche:";
			label6.Text = "Droite:";
			butUpsideDown.Text = "Sens dessus-dessous";
			button1.Text = "Centrer sur papier";
			labelCopies.Text = "Copies :";
			groupBox2.Text = "Orientation";
			radioPortrait.Text = "Portrait";
			radioLand.Text = "Paysage";
			groupBox5.Text = "Papier";
			checkCustom.Text = "Autre";
			groupBox4.Text = "Options de visualisation";
			radioPreview.Text = "Partielle";
			radioPreview1.Text = "Complète";
			butSelPrinter.Text = "Sélection d’imprimante";
			butExit.Text = "Quitter";
			butPrint.Text = "Imprimer";
			butUpdate.Text = "Mise à jour de prévisualisation";
			groupScale.Text = "Échelle";
			label1.Text = "Unités d’imprimante:";
			label2.Text = "Unités de dessin:";
			checkFit.Text = "Ajuster pour être entier";
			checkBnW.Text = "Noir-et-blanc";
			checkAsBitmap.Text = "en tant qu’image";
			groupBox1.Text = "Options de visualisation";
			checkGrayScale.Text = "En nuances du gris";
			groupPrintArea.Text = "Zone d’impression";
			radioExtends.Text = "Limites du dessin";
			radioWindow.Text = "Fenêtre";
			butPick.Text = "Sélection";
			butPen.Text = "Affectation de plumes";
			chkIgnoreGradientBG.Text = "Ignorer gradient couleur de fond";
		}
		/// <summary>
		/// Free up resources..
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are freed only on an explicit Dispose call, not from the
			// finalizer path. The null check covers a form that has no components container.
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
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).BeginInit();
            this.groupPrintArea.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupScale.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textCopies)).BeginInit();
            this.groupBox6.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.SuspendLayout();
            // 
            // butExit
            // 
            this.butExit.Text = "Quitter";
            this.formToolTip.SetToolTip(this.butExit, "Exit dialog");
            // 
            // groupPrintArea
            // 
            this.groupPrintArea.Location = new System.Drawing.Point(362, 514);
            this.groupPrintArea.Text = "Zone d’impression";
            // 
            // radioWindow
            // 
            this.radioWindow.Location = new System.Drawing.Point(6, 32);
            this.radioWindow.Size = new System.Drawing.Size(61, 17);
            this.radioWindow.Text = "Fenêtre";
            this.formToolTip.SetToolTip(this.radioWindow, "Use existing window as printable area");
            // 
            // radioExtends
            // 
            this.radioExtends.Location = new System.Drawing.Point(6, 14);
            this.radioExtends.Size = new System.Drawing.Size(105, 17);
            this.radioExtends.Text = "Limites du dessin";
            this.formToolTip.SetToolTip(this.radioExtends, "Set as printable area the extents of the drawing");
            // 
            // butPick
            // 
            this.butPick.Location = new System.Drawing.Point(134, 16);
            this.butPick.Text = "Sélection";
            this.formToolTip.SetToolTip(this.butPick, "Select printable area on screen");
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(362, 410);
            this.groupBox1.Size = new System.Drawing.Size(233, 101);
            this.groupBox1.Text = "Options de visualisation";
            // 
            // checkBnW
            // 
            this.checkBnW.Location = new System.Drawing.Point(2, 37);
            this.checkBnW.Size = new System.Drawing.Size(86, 17);
            this.checkBnW.Text = "Noir-et-blanc";
            this.formToolTip.SetToolTip(this.checkBnW, "Print as black and white");
            // 
            // butPen
            // 
            this.butPen.Location = new System.Drawing.Point(89, 15);
            this.butPen.Size = new System.Drawing.Size(130, 23);
            this.butPen.Text = "Affectation de plumes";
            this.formToolTip.SetToolTip(this.butPen, "Open the Pen Assignment dialog");
            // 
            // groupScale
            // 
            this.groupScale.Text = "Échelle";
            // 
            // textDunits
            // 
            this.textDunits.Location = new System.Drawing.Point(106, 39);
            this.textDunits.Size = new System.Drawing.Size(80, 20);
            this.formToolTip.SetToolTip(this.textDunits, "Amount of drawing units to set printer units");
            // 
            // textPunits
            // 
            this.textPunits.Location = new System.Drawing.Point(106, 13);
            this.textPunits.Size = new System.Drawing.Size(80, 20);
            this.formToolTip.SetToolTip(this.textPunits, "Amount of printer units to set drawing units");
            // 
            // checkFit
            // 
            this.checkFit.Size = new System.Drawing.Size(132, 17);
            this.checkFit.Text = "Ajuster pour être entier";
            this.formToolTip.SetToolTip(this.checkFit, "Set printer and drawing units automatically for the printable area to fit in pape" +
                    "r");
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(6, 42);
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.Text = "Unités de dessin:";
            this.formToolTip.SetToolTip(this.label2, "Amount of drawing units to set printer units");
            // 
            // label1
            // 
            this.label1.Size = new System.Drawing.Size(102, 13);
            this.label1.Text = "Unités d’imprimante:";
            this.formToolTip.SetToolTip(this.label1, "Amount of printer units to set drawing units");
            // 
            // radioLand
            // 
            this.radioLand.Size = new System.Drawing.Size(66, 17);
            this.radioLand.Text = "Paysage";
            this.formToolTip.SetToolTip(this.radioLand, "Set paper as Landscape");
            // 
            // radioPortrait
            // 
            this.formToolTip.SetToolTip(this.radioPortrait, "Set paper as Portrait");
            // 
            // groupBox3
            // 
            this.groupBox3.Text = "Marges d’impression";
            // 
            // radioinches
            // 
            this.radioinches.Size = new System.Drawing.Size(60, 17);
            this.radioinches.Text = "pouces";
            this.formToolTip.SetToolTip(this.radioinches, "Use inches");
            // 
            // radiomm
            // 
            this.formToolTip.SetToolTip(this.radiomm, "Use milimeters");
            // 
            // textMarTop
            // 
            this.textMarTop.Location = new System.Drawing.Point(75, 42);
            this.textMarTop.Size = new System.Drawing.Size(50, 20);
            this.formToolTip.SetToolTip(this.textMarTop, "Top margin of the printable area to the paper\'s edge");
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(17, 43);
            this.label3.Size = new System.Drawing.Size(33, 13);
            this.label3.Text = "Haut:";
            this.formToolTip.SetToolTip(this.label3, "Top margin of the printable area to the papers edge");
            // 
            // label4
            // 
            this.label4.Size = new System.Drawing.Size(48, 13);
            this.label4.Text = "Gauche:";
            this.formToolTip.SetToolTip(this.label4, "Left margin of the printable area to the papers edge");
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(130, 43);
            this.label5.Size = new System.Drawing.Size(28, 13);
            this.label5.Text = "Bas:";
            this.formToolTip.SetToolTip(this.label5, "Bottom margin of the printable area to the papers edge");
            // 
            // textMarLeft
            // 
            this.textMarLeft.Location = new System.Drawing.Point(75, 79);
            this.textMarLeft.Size = new System.Drawing.Size(50, 20);
            this.formToolTip.SetToolTip(this.textMarLeft, "Left margin of the printable area to the paper\'s edge");
            // 
            // textMarRight
            // 
            this.formToolTip.SetToolTip(this.textMarRight, "Right margin of the printable area to the paper\'s edge");
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(131, 79);
            this.label6.Size = new System.Drawing.Size(38, 13);
            this.label6.Text = "Droite:";
            this.formToolTip.SetToolTip(this.label6, "Right margin of the printable area to the papers edge");
            // 
            // textMarBottom
            // 
            this.formToolTip.SetToolTip(this.textMarBottom, "Bottom margin of the printable area to the paper\'s edge");
            // 
            // butPrint
            // 
            this.butPrint.Location = new System.Drawing.Point(438, 623);
            this.butPrint.Size = new System.Drawing.Size(72, 25);
            this.butPrint.Text = "Imprimer";
            this.formToolTip.SetToolTip(this.butPrint, "Print with selected properties");
            // 
            // butSelPrinter
            // 
            this.butSelPrinter.Location = new System.Drawing.Point(403, 578);
            this.butSelPrinter.Size = new System.Drawing.Size(120, 25);
            this.butSelPrinter.Text = "Sélection d’imprimante";
            this.formToolTip.SetToolTip(this.butSelPrinter, "Select printer to print with");
            // 
            // butUpdate
            // 
            this.butUpdate.Location = new System.Drawing.Point(170, 578);
            this.butUpdate.Size = new System.Drawing.Size(153, 25);
            this.butUpdate.Text = "Mise à jour de prévisualisation";
            this.formToolTip.SetToolTip(this.butUpdate, "Update the print preview by the print properties");
            // 
            // checkAsBitmap
            // 
            this.checkAsBitmap.Location = new System.Drawing.Point(124, 52);
            this.checkAsBitmap.Size = new System.Drawing.Size(105, 17);
            this.checkAsBitmap.Text = "en tant qu’image";
            this.formToolTip.SetToolTip(this.checkAsBitmap, "Print all elements on screen as bitmap e.g. text");
            // 
            // radioPreview
            // 
            this.radioPreview.Size = new System.Drawing.Size(62, 17);
            this.radioPreview.Text = "Partielle";
            this.formToolTip.SetToolTip(this.radioPreview, "Only display the area of the paper to be printed with a rectangle");
            // 
            // radioPreview1
            // 
            this.radioPreview1.Size = new System.Drawing.Size(69, 17);
            this.radioPreview1.Text = "Complète";
            this.formToolTip.SetToolTip(this.radioPreview1, "Show the full preview of the print");
            // 
            // groupBox4
            // 
            this.groupBox4.Size = new System.Drawing.Size(152, 33);
            this.groupBox4.Text = "Options de visualisation";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(113, 100);
            this.button1.Size = new System.Drawing.Size(113, 23);
            this.button1.Text = "Centrer sur papier";
            this.formToolTip.SetToolTip(this.button1, "Center printable area to the center of the paper");
            // 
            // groupBox5
            // 
            this.groupBox5.Text = "Papier";
            // 
            // comboPapers
            // 
            this.formToolTip.SetToolTip(this.comboPapers, "Select predifined paper size");
            // 
            // textPaperW
            // 
            this.formToolTip.SetToolTip(this.textPaperW, "Custom paper size width");
            // 
            // checkCustom
            // 
            this.checkCustom.Size = new System.Drawing.Size(51, 17);
            this.checkCustom.Text = "Autre";
            this.formToolTip.SetToolTip(this.checkCustom, "Use custom paper size");
            // 
            // textBoxPaperH
            // 
            this.formToolTip.SetToolTip(this.textBoxPaperH, "Custom paper size height");
            // 
            // labelPapers
            // 
            this.formToolTip.SetToolTip(this.labelPapers, "Paper size unit");
            // 
            // butUpsideDown
            // 
            this.butUpsideDown.Location = new System.Drawing.Point(9, 98);
            this.butUpsideDown.Text = "Sens dessus-dessous";
            this.formToolTip.SetToolTip(this.butUpsideDown, "Invert drawing vertically");
            // 
            // labelCopies
            // 
            this.labelCopies.Location = new System.Drawing.Point(379, 199);
            this.labelCopies.Size = new System.Drawing.Size(45, 13);
            this.labelCopies.Text = "Copies :";
            this.formToolTip.SetToolTip(this.labelCopies, "Number of copies to be printed");
            // 
            // textCopies
            // 
            this.formToolTip.SetToolTip(this.textCopies, "Number of copies to be printed");
            // 
            // checkGrayScale
            // 
            this.checkGrayScale.Location = new System.Drawing.Point(2, 53);
            this.checkGrayScale.Size = new System.Drawing.Size(117, 17);
            this.checkGrayScale.Text = "En nuances du gris";
            this.formToolTip.SetToolTip(this.checkGrayScale, "Print as greyscale");
            // 
            // chkIgnoreGradientBG
            // 
            this.chkIgnoreGradientBG.Location = new System.Drawing.Point(2, 74);
            this.chkIgnoreGradientBG.Size = new System.Drawing.Size(177, 17);
            this.chkIgnoreGradientBG.Text = "Ignorer gradient couleur de fond";
            this.formToolTip.SetToolTip(this.chkIgnoreGradientBG, "Do not print gradient background color");
            // 
            // comboPens
            // 
            this.comboPens.Size = new System.Drawing.Size(75, 21);
            // 
            // frmPrintManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(603, 669);
            this.Name = "frmPrintManager";
            this.Text = "Gestion d’impression";
            this.Load += new System.EventHandler(this.frmPrintManager_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).EndInit();
            this.groupPrintArea.ResumeLayout(false);
            this.groupPrintArea.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupScale.ResumeLayout(false);
            this.groupScale.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textCopies)).EndInit();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion
	}
}
