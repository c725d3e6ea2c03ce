/*
 * Edit panel for one section configuration. Initialize loads its icon into the picker and lists
 * its summary fields, preselecting the first form's image field. An icon change is written to the
 * configuration as soon as the picker raises IconChanged. The summary choice is stored only by
 * ValidateData, which sets or clears the first form's image field key and saves that form.
 * Initialize must run first because both paths use the configuration it stores.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
  internal class SectionTypeCtl : UserControl, Controls.IManagedControl
  {
    ISectionConfiguration mSectionType;
    private System.ComponentModel.IContainer components;
    private Label mSummaryLabel;
    private ListBox mSummaryList;
    private IconPickerCtl iconPickerCtl;
    private Label iconLabel;

    internal SectionTypeCtl()
    {
      InitializeComponent();
    }

    internal void Initialize(ISectionConfiguration sectionType)
    {
      mSectionType = sectionType;
      iconPickerCtl.Connection = (ENCConnection) sectionType.Collection.Connection;
      // A null or empty encoded icon shows no icon. Otherwise the text is decoded from Base64 and
      // read as icon data.
      if (sectionType.EncodedIcon == null || sectionType.EncodedIcon.Length == 0)
        iconPickerCtl.Icon = null;
      else
        iconPickerCtl.Icon = new System.Drawing.Icon(new System.IO.MemoryStream(Convert.FromBase64String(sectionType.EncodedIcon)));

      mSummaryList.Items.Clear();
      // "(None)" lets the user clear the summary field. It stays selected unless a listed field
      // matches the first form's image field.
      mSummaryList.Items.Add("(None)");
      mSummaryList.SelectedIndex = 0;
      foreach (IField field in sectionType.Fields)
      {
        if (field.Tag is IENSummaryField)
        {
          mSummaryList.Items.Add(field);
          if (field == mSectionType.SectionForms[0].ImageField)
            mSummaryList.SelectedItem = field;
        }
      }
    }

    #region IManagedControl Members
    void LanveTec.Controls.IManagedControl.ValidateData()
    {
      // Any other selection, such as "(None)", clears the key.
      if (mSummaryList.SelectedItem is IField)
        ((ENCSectionForm)mSectionType.SectionForms[0]).ImageFieldKey = ((IField)mSummaryList.SelectedItem).Key;
      else
        ((ENCSectionForm)mSectionType.SectionForms[0]).ImageFieldKey = null;
      ((ENCSectionForm)mSectionType.SectionForms[0]).Save();
    }

    void LanveTec.Controls.IManagedControl.Properties()
    {
      throw new InvalidOperationException("The Section types control does not contain properties.");
    }
    #endregion

    #region Event Handlers
    private void iconPickerCtl_IconChanged(object sender, EventArgs e)
    {
      System.IO.MemoryStream outStream = new MemoryStream(0);

      // Clearing the picker stores an empty string, which Initialize later treats as no icon.
      if (iconPickerCtl.Icon == null)
      {
        ((IENCSectionConfiguration)mSectionType).SetEncodedIcon("");
        return;
      }
      iconPickerCtl.Icon.Save(outStream);
      ((IENCSectionConfiguration)mSectionType).SetEncodedIcon(Convert.ToBase64String(outStream.GetBuffer()));

    }
    #endregion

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
      this.mSummaryLabel = new Label();
      this.mSummaryList = new ListBox();
      this.iconPickerCtl = new IconPickerCtl();
      this.iconLabel = new Label();
      this.SuspendLayout();
      // 
      // mSummaryLabel
      // 
      this.mSummaryLabel.AutoSize = true;
      this.mSummaryLabel.Location = new System.Drawing.Point(0, 55);
      this.mSummaryLabel.Name = "mSummaryLabel";
      this.mSummaryLabel.Size = new System.Drawing.Size(78, 13);
      this.mSummaryLabel.TabIndex = 0;
      this.mSummaryLabel.Text = "Summary Field:";
      // 
      // mSummaryList
      // 
      this.mSummaryList.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                  | AnchorStyles.Left)
                  | AnchorStyles.Right)));
      this.mSummaryList.FormattingEnabled = true;
      this.mSummaryList.Location = new System.Drawing.Point(84, 52);
      this.mSummaryList.Name = "mSummaryList";
      this.mSummaryList.Size = new System.Drawing.Size(317, 290);
      this.mSummaryList.Sorted = true;
      this.mSummaryList.TabIndex = 1;
      // 
      // iconPickerCtl
      // 
      this.iconPickerCtl.Connection = null;
      this.iconPickerCtl.Icon = null;
      this.iconPickerCtl.Location = new System.Drawing.Point(84, 0);
      this.iconPickerCtl.Name = "iconPickerCtl";
      this.iconPickerCtl.Size = new System.Drawing.Size(150, 47);
      this.iconPickerCtl.TabIndex = 0;
      this.iconPickerCtl.IconChanged += new EventHandler(this.iconPickerCtl_IconChanged);
      // 
      // iconLabel
      // 
      this.iconLabel.AutoSize = true;
      this.iconLabel.Location = new System.Drawing.Point(46, 4);
      this.iconLabel.Name = "iconLabel";
      this.iconLabel.Size = new System.Drawing.Size(31, 13);
      this.iconLabel.TabIndex = 2;
      this.iconLabel.Text = "Icon:";
      // 
      // SectionTypeCtl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.iconLabel);
      this.Controls.Add(this.iconPickerCtl);
      this.Controls.Add(this.mSummaryList);
      this.Controls.Add(this.mSummaryLabel);
      this.Name = "SectionTypeCtl";
      this.Size = new System.Drawing.Size(402, 362);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
