// Stand-in for VectorDraw.Professional.Dialogs.frmPrintManager, the print-manager dialog of the commercial
// VectorDraw Professional CAD control. Only the controls that vdFormsRes.frmPrintManager touches, created here
// so that the French subclass can lay them out, caption them and give them tooltips; no printing.
// The grouping follows the subclass's coordinates and tooltips.
using System.Windows.Forms;

namespace VectorDraw.Professional.Dialogs
{
    /// <summary>
    /// Creates every control in the constructor and nests them in one pass. Seven of the nine group
    /// boxes get children, while groupBox6 and groupBox7 are added to the form empty. The form
    /// holds those groups, the preview picture, the copies box and its label, and four buttons.
    /// WinForms groups radio buttons by container, so each of these pairs acts as one choice:
    /// radioWindow and radioExtends, radioPortrait and radioLand, radiomm and radioinches, and the
    /// two preview buttons. The ToolTip is created but put in no container.
    /// </summary>
    public class frmPrintManager : Form
    {
        protected ToolTip formToolTip;
        protected PictureBox picPreview;
        protected NumericUpDown textCopies;
        protected GroupBox groupPrintArea;
        protected GroupBox groupBox1;
        protected GroupBox groupScale;
        protected GroupBox groupBox2;
        protected GroupBox groupBox3;
        protected GroupBox groupBox4;
        protected GroupBox groupBox5;
        protected GroupBox groupBox6;
        protected GroupBox groupBox7;
        protected Button butExit;
        protected Button butPen;
        protected Button butPick;
        protected Button butPrint;
        protected Button butSelPrinter;
        protected Button butUpdate;
        protected Button butUpsideDown;
        protected Button button1;
        protected CheckBox checkBnW;
        protected CheckBox checkFit;
        protected CheckBox checkAsBitmap;
        protected CheckBox checkCustom;
        protected CheckBox checkGrayScale;
        protected CheckBox chkIgnoreGradientBG;
        protected RadioButton radioWindow;
        protected RadioButton radioExtends;
        protected RadioButton radioLand;
        protected RadioButton radioPortrait;
        protected RadioButton radioinches;
        protected RadioButton radiomm;
        protected RadioButton radioPreview;
        protected RadioButton radioPreview1;
        protected Label label1;
        protected Label label2;
        protected Label label3;
        protected Label label4;
        protected Label label5;
        protected Label label6;
        protected Label labelCopies;
        protected Label labelPapers;
        protected TextBox textDunits;
        protected TextBox textPunits;
        protected TextBox textMarTop;
        protected TextBox textMarLeft;
        protected TextBox textMarRight;
        protected TextBox textMarBottom;
        protected TextBox textPaperW;
        protected TextBox textBoxPaperH;
        protected ComboBox comboPapers;
        protected ComboBox comboPens;

        public frmPrintManager()
        {
            formToolTip = new ToolTip();
            picPreview = new PictureBox();
            textCopies = new NumericUpDown();
            groupPrintArea = new GroupBox();
            groupBox1 = new GroupBox();
            groupScale = new GroupBox();
            groupBox2 = new GroupBox();
            groupBox3 = new GroupBox();
            groupBox4 = new GroupBox();
            groupBox5 = new GroupBox();
            groupBox6 = new GroupBox();
            groupBox7 = new GroupBox();
            butExit = new Button();
            butPen = new Button();
            butPick = new Button();
            butPrint = new Button();
            butSelPrinter = new Button();
            butUpdate = new Button();
            butUpsideDown = new Button();
            button1 = new Button();
            checkBnW = new CheckBox();
            checkFit = new CheckBox();
            checkAsBitmap = new CheckBox();
            checkCustom = new CheckBox();
            checkGrayScale = new CheckBox();
            chkIgnoreGradientBG = new CheckBox();
            radioWindow = new RadioButton();
            radioExtends = new RadioButton();
            radioLand = new RadioButton();
            radioPortrait = new RadioButton();
            radioinches = new RadioButton();
            radiomm = new RadioButton();
            radioPreview = new RadioButton();
            radioPreview1 = new RadioButton();
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            label6 = new Label();
            labelCopies = new Label();
            labelPapers = new Label();
            textDunits = new TextBox();
            textPunits = new TextBox();
            textMarTop = new TextBox();
            textMarLeft = new TextBox();
            textMarRight = new TextBox();
            textMarBottom = new TextBox();
            textPaperW = new TextBox();
            textBoxPaperH = new TextBox();
            comboPapers = new ComboBox();
            comboPens = new ComboBox();

            groupPrintArea.Controls.AddRange(new Control[] { radioWindow, radioExtends, butPick });
            groupBox1.Controls.AddRange(new Control[] { checkBnW, checkGrayScale, checkAsBitmap, chkIgnoreGradientBG, butPen, comboPens });
            groupScale.Controls.AddRange(new Control[] { label1, label2, textPunits, textDunits, checkFit });
            groupBox2.Controls.AddRange(new Control[] { radioPortrait, radioLand });
            groupBox3.Controls.AddRange(new Control[] { radiomm, radioinches, label3, label4, label5, label6,
                textMarTop, textMarLeft, textMarRight, textMarBottom, butUpsideDown, button1 });
            groupBox4.Controls.AddRange(new Control[] { radioPreview, radioPreview1 });
            groupBox5.Controls.AddRange(new Control[] { comboPapers, checkCustom, textPaperW, textBoxPaperH, labelPapers });
            Controls.AddRange(new Control[] { picPreview, textCopies, labelCopies, groupPrintArea, groupBox1, groupScale,
                groupBox2, groupBox3, groupBox4, groupBox5, groupBox6, groupBox7, butExit, butPrint, butSelPrinter, butUpdate });
        }
    }
}
