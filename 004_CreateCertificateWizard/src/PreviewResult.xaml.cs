/*
 * Shows text in an editable box: a key press in the box enables saving, saving copies the box's
 * text into SavedFileContent and sets DialogResult true, and cancelling clears it and sets
 * DialogResult false.
 */
using System.Windows;
using System.Windows.Input;

namespace CreateCertificateWizard
{
    public partial class PreviewResult : Window
    {
        /// <summary>
        /// Null after cancel, so callers should read it only when the dialog result is true.
        /// </summary>
        public string SavedFileContent;
        public PreviewResult()
        {
            InitializeComponent();

            // Any key press the box reports enables saving, even one that changes no text.
            TxtBox.KeyDown += TxtBox_KeyDown;
        }

        private void TxtBox_KeyDown(object sender, KeyEventArgs textBoxKeyDownEvent)
        {
            BtnSaveChanges.IsEnabled = true;
        }

        private void BtnSaveChanges_Click(object sender, RoutedEventArgs saveChangesEvent)
        {
            SavedFileContent = TxtBox.Text;
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs cancelChangesEvent)
        {
            SavedFileContent = null;
            DialogResult = false;
            Close();
        }
    }
}
