/*
 * Dialog that collects an annotation for a collection's changes, either before saving them or
 * after an autosave has already saved them. Initialize must be called before the dialog is shown:
 * it sets the title, the change list, the predefined annotations and the starting text, whether OK
 * needs text, and whether Cancel is enabled. The caller reads Annotation after the dialog closes;
 * the Save and Cancel buttons set the DialogResult through their button properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	internal class frmAnnotateChanges : Form
	{
		#region Windows Form Designer generated code
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button mOKButton;
		private System.Windows.Forms.Button mCancelButton;
		private System.Windows.Forms.ListView mChangeList;
		private System.Windows.Forms.ListBox mPredefinedAnnotationsList;
		private System.Windows.Forms.TextBox mAnnotationTextBox;
		private System.Windows.Forms.Label mChangesLabel;
		private System.Windows.Forms.Label mPredefinedAnnotationsLabel;
		private System.Windows.Forms.Label mAnnotationLabel;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAnnotateChanges));
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.mChangeList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.mPredefinedAnnotationsList = new System.Windows.Forms.ListBox();
			this.mAnnotationTextBox = new System.Windows.Forms.TextBox();
			this.mChangesLabel = new System.Windows.Forms.Label();
			this.mPredefinedAnnotationsLabel = new System.Windows.Forms.Label();
			this.mAnnotationLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mOKButton
			// 
			this.mOKButton.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.Location = new System.Drawing.Point(327, 278);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Size = new System.Drawing.Size(80, 25);
			this.mOKButton.TabIndex = 1;
			this.mOKButton.Text = "Save";
			this.mOKButton.UseVisualStyleBackColor = true;
			// 
			// mCancelButton
			// 
			this.mCancelButton.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.Location = new System.Drawing.Point(413, 278);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Size = new System.Drawing.Size(80, 25);
			this.mCancelButton.TabIndex = 2;
			this.mCancelButton.Text = "Cancel";
			this.mCancelButton.UseVisualStyleBackColor = true;
			// 
			// mChangeList
			// 
			this.mChangeList.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right);
			this.mChangeList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.mChangeList.FullRowSelect = true;
			this.mChangeList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.mChangeList.Location = new System.Drawing.Point(85, 12);
			this.mChangeList.Name = "mChangeList";
			this.mChangeList.Size = new System.Drawing.Size(408, 88);
			this.mChangeList.TabIndex = 3;
			this.mChangeList.UseCompatibleStateImageBehavior = false;
			this.mChangeList.View = System.Windows.Forms.View.Details;
			this.mChangeList.Layout += new System.Windows.Forms.LayoutEventHandler(this.mChangeList_Layout);
			// 
			// mPredefinedAnnotationsList
			// 
			this.mPredefinedAnnotationsList.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right);
			this.mPredefinedAnnotationsList.FormattingEnabled = true;
			this.mPredefinedAnnotationsList.Location = new System.Drawing.Point(85, 106);
			this.mPredefinedAnnotationsList.Name = "mPredefinedAnnotationsList";
			this.mPredefinedAnnotationsList.Size = new System.Drawing.Size(408, 82);
			this.mPredefinedAnnotationsList.TabIndex = 4;
			this.mPredefinedAnnotationsList.SelectedIndexChanged += new System.EventHandler(this.mPredefinedAnnotationsList_SelectedIndexChanged);
			// 
			// mAnnotationTextBox
			// 
			this.mAnnotationTextBox.AcceptsReturn = true;
			this.mAnnotationTextBox.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right);
			this.mAnnotationTextBox.Location = new System.Drawing.Point(85, 194);
			this.mAnnotationTextBox.Multiline = true;
			this.mAnnotationTextBox.Name = "mAnnotationTextBox";
			this.mAnnotationTextBox.Size = new System.Drawing.Size(408, 78);
			this.mAnnotationTextBox.TabIndex = 0;
			this.mAnnotationTextBox.Enter += new System.EventHandler(this.mAnnotationTextBox_Enter);
			this.mAnnotationTextBox.Leave += new System.EventHandler(this.mAnnotationTextBox_Leave);
			this.mAnnotationTextBox.TextChanged += new System.EventHandler(this.mAnnotationTextBox_TextChanged);
			// 
			// mChangesLabel
			// 
			this.mChangesLabel.AutoSize = true;
			this.mChangesLabel.Location = new System.Drawing.Point(27, 14);
			this.mChangesLabel.Name = "mChangesLabel";
			this.mChangesLabel.Size = new System.Drawing.Size(52, 13);
			this.mChangesLabel.TabIndex = 5;
			this.mChangesLabel.Text = "Changes:";
			// 
			// mPredefinedAnnotationsLabel
			// 
			this.mPredefinedAnnotationsLabel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.mPredefinedAnnotationsLabel.Location = new System.Drawing.Point(12, 109);
			this.mPredefinedAnnotationsLabel.Name = "mPredefinedAnnotationsLabel";
			this.mPredefinedAnnotationsLabel.Size = new System.Drawing.Size(67, 31);
			this.mPredefinedAnnotationsLabel.TabIndex = 6;
			this.mPredefinedAnnotationsLabel.Text = "Predefined Annotations:";
			// 
			// mAnnotationLabel
			// 
			this.mAnnotationLabel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.mAnnotationLabel.AutoSize = true;
			this.mAnnotationLabel.Location = new System.Drawing.Point(21, 197);
			this.mAnnotationLabel.Name = "mAnnotationLabel";
			this.mAnnotationLabel.Size = new System.Drawing.Size(61, 13);
			this.mAnnotationLabel.TabIndex = 7;
			this.mAnnotationLabel.Text = "Annotation:";
			// 
			// frmAnnotateChanges
			// 
			this.AcceptButton = this.mOKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new System.Drawing.Size(505, 315);
			this.Controls.Add(this.mAnnotationLabel);
			this.Controls.Add(this.mPredefinedAnnotationsLabel);
			this.Controls.Add(this.mChangesLabel);
			this.Controls.Add(this.mAnnotationTextBox);
			this.Controls.Add(this.mPredefinedAnnotationsList);
			this.Controls.Add(this.mChangeList);
			this.Controls.Add(this.mCancelButton);
			this.Controls.Add(this.mOKButton);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAnnotateChanges";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Annotate Changes";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		
		internal frmAnnotateChanges()
		{
			//This call is required by the Windows Form Designer.
			InitializeComponent();
		}
		
		#region Declarations
		
		/// <summary>
		/// When true, OK stays disabled while the annotation box is empty.
		/// </summary>
		private bool mAnnotationRequired;
		private ENCCollection mCollection;
		
		#endregion
		
		#region Operations
		
		internal void Initialize(ENCCollection collection, bool annotationRequired, string annotation, bool inAutosave, bool canCancel)
		{
			mAnnotationRequired = annotationRequired;
			mCollection = collection;
			// After an autosave the list shows one fixed line instead of the change descriptions,
			// and the OK button reads "Annotate".
			if (inAutosave)
			{
				this.Text = collection.Description(DescriptionUsages.Presentation) + " - Annotate Changes";
			}
			else
			{
				this.Text = collection.Description(DescriptionUsages.Presentation) + " - Save and Annotate Changes";
			}
			mChangeList.Items.Clear();
			if (inAutosave)
			{
				AddChangeItem("Changes Already Saved");
				mChangesLabel.Visible = false;
				mOKButton.Text = "Annotate";
			}
			else
			{
				foreach (string lChange in collection.ChangeDescriptions)
				{
					AddChangeItem(lChange);
				}
				mChangesLabel.Visible = true;
				mOKButton.Text = "Save";
			}
			mChangeList.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
			// Predefined annotations come from the collection's connection.
			foreach (string lAnnotation in mCollection.Connection.PredefinedAnnotations)
			{
				mPredefinedAnnotationsList.Items.Add(lAnnotation);
			}

			mAnnotationTextBox.Text = annotation;
			// Setting Text raises TextChanged only if the text differs, so the OK state is set
			// here as well; when no annotation is required, OK keeps its current state.
			if (mAnnotationRequired)
			{
				mOKButton.Enabled = (mAnnotationTextBox.Text.Length > 0);
			}
			
			mCancelButton.Enabled = canCancel;
		}
		
		internal void AddChangeItem(string s)
		{
			mChangeList.Items.Add(s);
		}
		
		#endregion
		
		#region Properties
		
		internal string Annotation
		{
			get
			{
				return mAnnotationTextBox.Text;
			}
		}
		#endregion

		#region Event Handlers

		private void mChangeList_Layout(object sender, LayoutEventArgs e)
		{
			mChangeList.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
		}
		
		private void mAnnotationTextBox_TextChanged(object sender, EventArgs e)
		{
			// Required and empty disables OK; when no annotation is required, OK is always
			// enabled.
			mOKButton.Enabled = (!mAnnotationRequired || (mAnnotationTextBox.Text.Length > 0));
		}

		/// <summary>
		/// The box is multiline and accepts Return, so clearing AcceptButton while it has focus
		/// lets Enter insert a line instead of pressing Save; Leave restores it.
		/// </summary>
		private void mAnnotationTextBox_Enter(object sender, EventArgs e)
		{
			this.AcceptButton = null;
		}

		private void mAnnotationTextBox_Leave(object sender, EventArgs e)
		{
			this.AcceptButton = mOKButton;
		}

		private void mPredefinedAnnotationsList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The Visible check ignores selection changes made before the form is shown. A pick
			// replaces the whole annotation and moves the caret to the end so the user can add to
			// it.
			if (this.Visible && (mPredefinedAnnotationsList.SelectedItem != null))
			{
				mAnnotationTextBox.Text = mPredefinedAnnotationsList.SelectedItem.ToString();
				mAnnotationTextBox.Focus();
				mAnnotationTextBox.SelectionStart = mAnnotationTextBox.Text.Length;
			}
		}
		#endregion
	}
}
