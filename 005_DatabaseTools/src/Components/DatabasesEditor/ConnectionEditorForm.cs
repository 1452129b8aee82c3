/*
 * Windows Forms dialog that hosts one ConnectionEditorFrame filling its client area and passes
 * itself to the frame as holder, so the frame can end the dialog through OK or Cancel. The
 * constructors choose the frame's buttons and whether an existing connection item is loaded.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Core.Configuration;
using DatabaseSettings.AdministratorEngine;
using DatabaseSettings.Components;
using DatabaseSettings.Components.ConnectionEditor;

namespace DatabaseTools.Components.DatabasesEditor;

public class ConnectionEditorForm : Form, IGuiElementHolder, IManagementControl
{
    #region .  Fields  .

    /// <summary>
    /// Handed to the frame; calls SafeReConnect with the application's first open form.
    /// </summary>
    private readonly Action reConnectMethod = () => { DbOdsLiftingProgressForm.SafeReConnect(Application.OpenForms[0]); };

    #endregion


#pragma warning disable IDE0044
    private IContainer components;
#pragma warning restore IDE0044
    private ConnectionEditorFrame connectionEditorFrame1;

    public ConnectionEditorForm() => InitializeComponent();

    public ConnectionEditorForm(DataModel model)
        : this() => connectionEditorFrame1.Initialize(this, model, ButtonTypes.OkCancel, reConnectMethod);

    public ConnectionEditorForm(DataModel model, ConnectionItem connectionItem, bool editOnlyNames)
        : this()
    {
        // A null item takes the same path as the model-only constructor; an existing item adds the
        // set-default button and loads its values before editOnlyNames sets which controls are
        // enabled.
        if (connectionItem == null)
        {
            connectionEditorFrame1.Initialize(this, model, ButtonTypes.OkCancel, reConnectMethod);
        }
        else
        {
            connectionEditorFrame1.Initialize(this, model, ButtonTypes.OkSetDefCancel, reConnectMethod);
            connectionEditorFrame1.SetConnectionItem(connectionItem);
            connectionEditorFrame1.SetControlsEnability(editOnlyNames);
        }
    }

    public void CloseActive()
    {
        Close();
    }

    public void OK()
    {
        // Set before closing so a ShowDialog caller sees OK; Cancel leaves the result unchanged.
        DialogResult = DialogResult.OK;
        CloseActive();
    }

    public void Cancel()
    {
        CloseActive();
    }

    public Control GetManagementControl()
    {
        // This dialog supplies no management control.
        return null;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        connectionEditorFrame1 = new ConnectionEditorFrame();
        SuspendLayout();

        // 
        // connectionEditorFrame1
        // 
        connectionEditorFrame1.Dock = DockStyle.Fill;
        connectionEditorFrame1.Location = new System.Drawing.Point(0, 0);
        connectionEditorFrame1.Name = "connectionEditorFrame1";
        connectionEditorFrame1.Size = new System.Drawing.Size(500, 115);
        connectionEditorFrame1.TabIndex = 0;

        // 
        // ConnectionEditorForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(499, 122);
        Controls.Add(connectionEditorFrame1);
        Name = @"ConnectionEditorForm";
        Text = @"ConnectionEditorForm";
        ResumeLayout(false);
    }
}
