/*
 * Shows one transition type's source and target state names and lets the user choose whether the
 * collection owner may perform it. Initialize fills the labels and the checkbox. ValidateData
 * writes the checkbox back to the transition type and saves it, so Initialize must run first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
  internal class TransitionTypeCtl : UserControl, Controls.IManagedControl
  {
    private System.ComponentModel.IContainer components;
    private Label mFromLabel;
    private Label mToLabel;
    private Label mSourceStateName;
    private Label mTargetStateName;
    private CheckBox mOwnerEnabledCheckBox;
    private ENCTransitionType mTransitionType;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    private void InitializeComponent()
    {
      this.mFromLabel = new Label();
      this.mToLabel = new Label();
      this.mSourceStateName = new Label();
      this.mTargetStateName = new Label();
      this.mOwnerEnabledCheckBox = new CheckBox();
      this.SuspendLayout();
      // 
      // mFromLabel
      // 
      this.mFromLabel.AutoSize = true;
      this.mFromLabel.Location = new Point(0, 0);
      this.mFromLabel.Name = "mFromLabel";
      this.mFromLabel.Size = new Size(33, 13);
      this.mFromLabel.TabIndex = 0;
      this.mFromLabel.Text = "From:";
      // 
      // mToLabel
      // 
      this.mToLabel.AutoSize = true;
      this.mToLabel.Location = new Point(-3, 24);
      this.mToLabel.Name = "mToLabel";
      this.mToLabel.Size = new Size(23, 13);
      this.mToLabel.TabIndex = 1;
      this.mToLabel.Text = "To:";
      // 
      // mSourceStateName
      // 
      this.mSourceStateName.AutoSize = true;
      this.mSourceStateName.Location = new Point(35, 0);
      this.mSourceStateName.Name = "mSourceStateName";
      this.mSourceStateName.Size = new Size(66, 13);
      this.mSourceStateName.TabIndex = 2;
      this.mSourceStateName.Text = "SourceState";
      // 
      // mTargetStateName
      // 
      this.mTargetStateName.AutoSize = true;
      this.mTargetStateName.Location = new Point(35, 24);
      this.mTargetStateName.Name = "mTargetStateName";
      this.mTargetStateName.Size = new Size(63, 13);
      this.mTargetStateName.TabIndex = 3;
      this.mTargetStateName.Text = "TargetState";
      this.mTargetStateName.Layout += new LayoutEventHandler(this.mTargetStateName_Layout);
      // 
      // mOwnerEnabledCheckBox
      // 
      this.mOwnerEnabledCheckBox.AutoSize = true;
      this.mOwnerEnabledCheckBox.Location = new Point(38, 48);
      this.mOwnerEnabledCheckBox.Name = "mOwnerEnabledCheckBox";
      this.mOwnerEnabledCheckBox.Size = new Size(300, 17);
      this.mOwnerEnabledCheckBox.TabIndex = 4;
      this.mOwnerEnabledCheckBox.Text = "Permit Collection Owner to Perform This Type of Transition";
      this.mOwnerEnabledCheckBox.UseVisualStyleBackColor = true;
      // 
      // TransitionTypeCtl
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.mOwnerEnabledCheckBox);
      this.Controls.Add(this.mTargetStateName);
      this.Controls.Add(this.mSourceStateName);
      this.Controls.Add(this.mToLabel);
      this.Controls.Add(this.mFromLabel);
      this.Name = "TransitionTypeCtl";
      this.Size = new Size(343, 150);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion

    public TransitionTypeCtl()
    {
      InitializeComponent();
    }

    internal void Initialize(ENCTransitionType transitionType)
    {
      mTransitionType = transitionType;
      mSourceStateName.Text = transitionType.SourceState.Name;
      mTargetStateName.Text = transitionType.TargetState.Name;
      mOwnerEnabledCheckBox.Checked = transitionType.IsOwnerEnabled;
    }

    #region IManagedControl Members
    void LanveTec.Controls.IManagedControl.ValidateData()
    {
      mTransitionType.IsOwnerEnabled = mOwnerEnabledCheckBox.Checked;
      mTransitionType.Save();
    }

    void LanveTec.Controls.IManagedControl.Properties()
    {
      //obliged to implement this, but there really are no properties to view.
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Runs when the target name label lays out. It places each caption three pixels to the left of
    /// its name label. For example, a target label at Left 35 and a "To:" caption 23 wide give the
    /// caption Left 9.
    /// </summary>
    private void mTargetStateName_Layout(object sender, LayoutEventArgs e)
    {
      mFromLabel.Left = mSourceStateName.Left - mFromLabel.Width - 3;
      mToLabel.Left = mTargetStateName.Left - mToLabel.Width - 3;
    }
    #endregion
  }
}
