/*
 * Dialog that hosts a ContainerObjectControl filling the whole form. Assigning RootContainer hands
 * the container to that control, and closing the form asks the control to save pending changes. If
 * that throws, the user sees the message and chooses whether to close anyway.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// Summary description for frmCollectionConfiguration.
  /// </summary>
  internal class frmCollectionConfiguration : Form
  {
    private System.ComponentModel.IContainer components;
    private ContainerObjectControl mContainerObjectCtl;
    private IManagedContainer mContainer;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCollectionConfiguration));
      this.mContainerObjectCtl = new ContainerObjectControl();
      this.SuspendLayout();
      // 
      // mContainerObjectCtl
      // 
      this.mContainerObjectCtl.Dock = DockStyle.Fill;
      this.mContainerObjectCtl.Location = new System.Drawing.Point(0, 0);
      this.mContainerObjectCtl.Name = "mContainerObjectCtl";
      this.mContainerObjectCtl.Size = new System.Drawing.Size(613, 403);
      this.mContainerObjectCtl.TabIndex = 0;
      // 
      // frmCollectionConfiguration
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(613, 403);
      this.Controls.Add(this.mContainerObjectCtl);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MinimizeBox = false;
      this.Name = "frmCollectionConfiguration";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "frmCollectionConfiguration";
      this.FormClosing += new FormClosingEventHandler(this.frmCollectionConfiguration_FormClosing);
      this.ResumeLayout(false);
    }
    #endregion

    internal frmCollectionConfiguration()
    {
      InitializeComponent();
    }

    #region Properties
    internal IManagedContainer RootContainer
    {
      get
      {
        return mContainer;
      }
      // Each assignment initializes the hosted control again with the new container.
      set
      {
        mContainer = value;
        mContainerObjectCtl.Initialize(mContainer);
      }
    }
    #endregion

    #region Event Handlers
    private void frmCollectionConfiguration_FormClosing(object sender, FormClosingEventArgs e)
    {
      try
      {
        mContainerObjectCtl.CheckSaveChanges();
      }
      catch (Exception ex)
      {
        // Adds a period unless the message already ends with one, so "Save failed" becomes "Save
        // failed." before the question.
        string message = ex.Message + (ex.Message.EndsWith(".") ? "" : ".");
        DialogResult result = MessageBox.Show(
          string.Format("Sorry, {0}\n\nDo you want to continue closing?", message), 
          "Error Closing", 
          MessageBoxButtons.YesNo, 
          MessageBoxIcon.Error);
        // Answering No cancels the close and keeps the form open. Yes lets the close go on.
        if ( result == DialogResult.No)
          e.Cancel = true;
      }
      return;
    }
    #endregion
  }
}
