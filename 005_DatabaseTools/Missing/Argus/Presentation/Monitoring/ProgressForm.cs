using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Argus.Presentation.Monitoring
{
    /// <summary>
    /// Progress dialog of a background job. When shown it runs backgroundWorker1_DoWork on backgroundWorker,
    /// shows the reported percentage and state; it closes with OK when the job ends, or shows the error
    /// (details on demand) and waits for Close.
    /// </summary>
    public class ProgressForm : Form
    {
        protected BackgroundWorker backgroundWorker;
        private readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Top };
        private readonly Label lblState = new Label { Dock = DockStyle.Top, Height = 36 };
        private readonly TextBox txtDetails = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Visible = false };
        private readonly Button btnClose = new Button { Enabled = false, AutoSize = true };
        private readonly Button btnDetails = new Button { AutoSize = true };

        public ProgressForm()
        {
            backgroundWorker = new BackgroundWorker { WorkerReportsProgress = true };
            backgroundWorker.DoWork += backgroundWorker1_DoWork;
            backgroundWorker.ProgressChanged += BackgroundWorkerProgressChanged;
            backgroundWorker.RunWorkerCompleted += BackgroundWorkerRunWorkerCompleted;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { btnClose, btnDetails });
            Controls.AddRange(new Control[] { txtDetails, lblState, progressBar, buttons });
            btnClose.Click += (sender, e) => Close();
            btnDetails.Click += (sender, e) => txtDetails.Visible = !txtDetails.Visible;
            ClientSize = new Size(420, 220);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
        }

        /// <summary>
        /// Captions of the buttons: [0] close, [1] details.
        /// </summary>
        protected string[] BtnLabels { get; } = { "Закрыть", "Подробнее" };

        /// <summary>
        /// Sets the form's texts; runs when the form loads.
        /// </summary>
        protected virtual void InitializeComponentStringsLoc()
        {
        }

        /// <summary>
        /// The job; an exception is the job's failure.
        /// </summary>
        protected virtual void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitializeComponentStringsLoc();
            btnClose.Text = BtnLabels[0];
            btnDetails.Text = BtnLabels[1];
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The dialog cannot be closed while the job runs.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = backgroundWorker.IsBusy;
            base.OnFormClosing(e);
        }

        private void BackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, e.ProgressPercentage));
            lblState.Text = Convert.ToString(e.UserState);
            txtDetails.AppendText(lblState.Text + Environment.NewLine);
        }

        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                DialogResult = DialogResult.OK;
                return;
            }

            lblState.ForeColor = Color.Red;
            lblState.Text = "Операция завершилась с ошибкой";
            txtDetails.AppendText(e.Error + Environment.NewLine);
            btnClose.Enabled = true;
        }
    }
}
