// Stand-in for VectorDraw.Professional.Dialogs.frmPenAsigment, the pen-assignment dialog of the commercial
// VectorDraw Professional CAD control. Only the controls that vdFormsRes.frmPenAsigment touches, created here
// so that the French subclass can lay them out and caption them; no pen editing.
using System.Windows.Forms;

namespace VectorDraw.Professional.Dialogs
{
    public class frmPenAsigment : Form
    {
        protected Button butOk;
        protected Button butCancel;
        protected Label label1;
        protected Label label2;
        protected Label label3;
        protected Label label4;
        protected Label label5;
        protected PictureBox picColor;
        protected TextBox textWidth;

        public frmPenAsigment()
        {
            butOk = new Button();
            butCancel = new Button();
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            picColor = new PictureBox();
            textWidth = new TextBox();
            Controls.AddRange(new Control[] { butOk, butCancel, label1, label2, label3, label4, label5, picColor, textWidth });
        }
    }
}
