/*
 * Opens two localized dialogs through subclasses that expose their inherited controls' captions.
 * It checks the window title and captions after Show and one message pump, once Load handlers have
 * run.
 */
using System.Windows.Forms;
using Xunit;

namespace Tests.vdFormsRes
{
    // 012_vdFormsRes: the French dialogs over the VectorDraw stand-in, shown as VectorDraw shows them.
    // The probes only read the inherited controls.
    [Collection("DatabaseTools")]
    public class vdFormsResTests
    {
        /// <summary>
        /// Derives from the dialog to reach its inherited controls; Captions returns them in a
        /// fixed order that matches the expected array.
        /// </summary>
        private class PrintManagerProbe : global::vdFormsRes.frmPrintManager
        {
            public string[] Captions()
            {
                return new[] { groupBox2.Text, radioPortrait.Text, radiomm.Text, groupBox3.Text, butExit.Text };
            }
        }

        private class PenAsigmentProbe : global::vdFormsRes.frmPenAsigment
        {
            public string[] Captions()
            {
                return new[] { label1.Text, label2.Text, label4.Text, butCancel.Text };
            }
        }

        [Fact]
        public void PrintManagerShowsFrenchCaptionsAfterLoad()
        {
            using (var form = new PrintManagerProbe())
            {
                form.Show();
                // DoEvents processes pending messages, so the Load handler has run before the
                // captions are read.
                Application.DoEvents();
                Assert.Equal("Gestion d’impression", form.Text);
                // Orientation, Portrait and mm are set only by the Load handler.
                Assert.Equal(new[] { "Orientation", "Portrait", "mm", "Marges d’impression", "Quitter" }, form.Captions());
                form.Close();
            }
        }

        [Fact]
        public void PenAsigmentShowsFrenchCaptions()
        {
            using (var form = new PenAsigmentProbe())
            {
                form.Show();
                Application.DoEvents();
                Assert.Equal("Affectation de plumes", form.Text);
                // The mm caption here has a leading space.
                Assert.Equal(new[] { "Couleur:", "Épaisseur", " mm", "Annuler" }, form.Captions());
                form.Close();
            }
        }
    }
}
