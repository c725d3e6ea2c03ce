/*
 * A dialog that steps through the actions of one collection, showing each action's verb, date,
 * operator and any annotation. Initialize must run before the form is shown. It finds the given
 * action's index in its collection's Actions list, and the Next and Previous buttons then move
 * that index and set their own enabled state at the ends of the list. Annotate opens an annotation
 * dialog and, on OK, annotates the action at the current index and refreshes the annotation panel.
 * While the read-only multi-line box has focus, the OK button stops acting as the accept button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LanveTec.ENFramework.Client;
using LanveTec.ENFramework.Server;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Displays information about an Action executed on a Section.
	/// </summary>
	internal class frmActionProperties : System.Windows.Forms.Form
    {
		#region Instance variables
		/// <summary>
		/// Contains the required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The Action being displayed.
		/// </summary>
		private IAction mAction;

		/// <summary>
		/// The index of the Action currently shown.
		/// </summary>
		private int mCurActionIndex;
		private System.Windows.Forms.Button mOKButton;
		private System.Windows.Forms.Label mActionNameLabel;
		private System.Windows.Forms.Label mActionOperatorLabel;
		private System.Windows.Forms.Label mActionDateLabel;
		private System.Windows.Forms.Label mActionName;
		private System.Windows.Forms.Label mActionOperator;
		private System.Windows.Forms.Label mActionDate;
		private System.Windows.Forms.Button mNextButton;
		private System.Windows.Forms.Button mPreviousButton;
		/// <summary>
		/// The button used to annotate this action.
		/// </summary>
		private System.Windows.Forms.Button mAnnotateButton;
		private System.Windows.Forms.GroupBox mAnnotationFrame;
		private System.Windows.Forms.Label mAnnotationDateLabel;
		private System.Windows.Forms.Label mAnnotatorNameLabel;
		private System.Windows.Forms.TextBox mAnnotationTextBox;
		private System.Windows.Forms.Label mAnnotatorName;
		private System.Windows.Forms.Label mAnnotationDate;
		#endregion
		
		#region Construction and finalization
		/// <summary>
		/// Instantiates an action properties form.
		/// </summary>
		internal frmActionProperties()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();			
		}
		#endregion

		/// <summary>
		/// Initializes this form for the provided Action.
		/// </summary>
        internal void Initialize(IAction a) {
			mAction = a;
			// Linear search by reference equality; if the action is not found, mCurActionIndex
			// keeps its previous value, which is 0 on a new form.
			for( int i= 0; i< mAction.Collection.Actions.Count; i++)
				if( a == a.Collection.Actions[i]) {
					mCurActionIndex = i;
					break;
				}
			// With 3 actions and index 2, Previous is enabled and Next is disabled because 2 < 2
			// is false.
			mPreviousButton.Enabled = mCurActionIndex > 0;
			mNextButton.Enabled = mCurActionIndex < mAction.Collection.Actions.Count - 1;
			ShowAction(mAction);
		}

		private void mNextButton_Click(object sender, System.EventArgs e) {
			try {
				System.Windows.Forms.Application.UseWaitCursor = true;
				// The index moves before the action is shown; disabling Next at the last index is
				// what keeps it inside the list.
				mCurActionIndex++;
				ShowAction(mAction.Collection.Actions[mCurActionIndex]);
				mNextButton.Enabled = mCurActionIndex < mAction.Collection.Actions.Count - 1;
				mPreviousButton.Enabled = mCurActionIndex > 0;
			}
			catch(System.Exception ex) {
				// Failures are reported through ErrorReport rather than propagating out of the
				// click handler.
				ErrorReport.Show(ex, "Error Showing Next Action", mAction.Connection);
			}
			finally {
				// The wait cursor is cleared in finally, so it is reset even when showing the
				// action fails.
				System.Windows.Forms.Application.UseWaitCursor = false;
			}
			
			
		}

		private void mPreviousButton_Click(object sender, System.EventArgs e) {
			try {
				System.Windows.Forms.Application.UseWaitCursor = true;
				mCurActionIndex--;
				ShowAction(mAction.Collection.Actions[mCurActionIndex]);
				mNextButton.Enabled = mCurActionIndex < mAction.Collection.Actions.Count - 1;
				mPreviousButton.Enabled = mCurActionIndex > 0;
			}
			catch(System.Exception ex) {
				ErrorReport.Show(ex, "Error Showing Previous Action",mAction.Connection);
			}
			finally {
				System.Windows.Forms.Application.UseWaitCursor = false;
			}
			
		}

		private void mAnnotateButton_Click(object sender, System.EventArgs e) {
			frmAnnotateChanges fac = new frmAnnotateChanges();
			try {
				// The annotation dialog starts with empty text.
				string annotation = "";
                fac.Initialize((ENCCollection)mAction.Collection, true, annotation, true, true);
				if (fac.ShowDialog() == DialogResult.OK) {
					try {
						System.Windows.Forms.Application.UseWaitCursor = true;
						annotation = fac.Annotation;
						// Reads the action at the current index, because after Next or Previous it
						// can differ from mAction, the one passed to Initialize.
						IAction curAction = mAction.Collection.Actions[mCurActionIndex];
						((ENCAction)curAction).Annotate(annotation, false);
						// Refreshes only the annotation panel so the newly written annotation
						// appears at once.
						ShowAnnotation(curAction);
					}
					catch (System.Exception ex) {
						ErrorReport.Show(ex, "Error Annotating Action", mAction.Connection);
					}
					finally {
						System.Windows.Forms.Application.UseWaitCursor = false;
					}
				}
			}
			finally { 
				// The dialog is disposed whether or not the user confirmed it.
				fac.Dispose();
			}
	
		}

		/// <summary>
		/// Accommodates multiline text entry in the annotationTextbox control.
		/// </summary>
		private void mAnnotationTextBox_Enter(object sender, System.EventArgs e)
		{
			//drop the activation of the Ok button during annotation edit
			this.AcceptButton = null; 
			// Clearing both AcceptButton and the button's DialogResult keeps the Enter key inside
			// the multi-line box from closing the form.
			this.mOKButton.DialogResult = DialogResult.None;
		}

		/// <summary>
		/// Restores functioning of Ok button after multiline annotation editing is completed.
		/// </summary>
		private void mAnnotationTextBox_Leave(object sender, System.EventArgs e)
		{
			//restore Ok button activation,after editing multiline text in  annotation control
			this.AcceptButton = this.mOKButton;			
			// Restores the designer settings, so Enter and OK close the dialog with
			// DialogResult.OK again.
			this.mOKButton.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Show the details about the argument Action.
		/// </summary>
		private void ShowAction(IAction a) {
			mActionName.Text = a.Verb;
			mActionDate.Text = a.ActionDate.ToString();
			// The operator is shown as the home collection name of the person looked up by the
			// action's OwnerKey.
			mActionOperator.Text = a.Connection.People[a.OwnerKey].HomeCollection.Name;
			ShowAnnotation(a);
		}

		/// <summary>
		/// Shows the annotation for this action.
		/// </summary>
		private void ShowAnnotation(IAction a) {
			// A non-empty annotation shows the frame and hides the Annotate button, so an action
			// can be annotated only once from this form.
			if(a.Annotation != null && a.Annotation.Length > 0) {
				mAnnotationFrame.Visible = true;
				mAnnotationTextBox.Text = a.Annotation;
				mAnnotationDate.Text = a.AnnotationDate.ToString();
				mAnnotatorName.Text = a.Connection.People[a.AnnotatorKey].HomeCollection.Name;
				mAnnotateButton.Visible = false;
			}
			else {
				mAnnotationFrame.Visible = false;
				// Without an annotation, the Annotate button appears only when the action requires
				// one and the collection is administrable.
				mAnnotateButton.Visible = a.AnnotationRequired && a.Collection.IsAdministrable;
			}
		}
		
		#region Windows Form Designer generated properties and methods
		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ){
			// Designer components are disposed only on an explicit dispose, not during
			// finalization.
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmActionProperties));
			this.mOKButton = new System.Windows.Forms.Button();
			this.mActionNameLabel = new System.Windows.Forms.Label();
			this.mActionOperatorLabel = new System.Windows.Forms.Label();
			this.mActionDateLabel = new System.Windows.Forms.Label();
			this.mActionName = new System.Windows.Forms.Label();
			this.mActionOperator = new System.Windows.Forms.Label();
			this.mActionDate = new System.Windows.Forms.Label();
			this.mNextButton = new System.Windows.Forms.Button();
			this.mPreviousButton = new System.Windows.Forms.Button();
			this.mAnnotateButton = new System.Windows.Forms.Button();
			this.mAnnotationFrame = new System.Windows.Forms.GroupBox();
			this.mAnnotatorName = new System.Windows.Forms.Label();
			this.mAnnotationDate = new System.Windows.Forms.Label();
			this.mAnnotationDateLabel = new System.Windows.Forms.Label();
			this.mAnnotatorNameLabel = new System.Windows.Forms.Label();
			this.mAnnotationTextBox = new System.Windows.Forms.TextBox();
			this.mAnnotationFrame.SuspendLayout();
			this.SuspendLayout();
			// 
			// mOKButton
			// 
			this.mOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.Location = new System.Drawing.Point(321, 213);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Size = new System.Drawing.Size(80, 25);
			this.mOKButton.TabIndex = 0;
			this.mOKButton.Text = "OK";
			this.mOKButton.UseVisualStyleBackColor = true;
			// 
			// mActionNameLabel
			// 
			this.mActionNameLabel.AutoSize = true;
			this.mActionNameLabel.Location = new System.Drawing.Point(32, 18);
			this.mActionNameLabel.Name = "mActionNameLabel";
			this.mActionNameLabel.Size = new System.Drawing.Size(38, 13);
			this.mActionNameLabel.TabIndex = 5;
			this.mActionNameLabel.Text = "Name:";
			// 
			// mActionOperatorLabel
			// 
			this.mActionOperatorLabel.AutoSize = true;
			this.mActionOperatorLabel.Location = new System.Drawing.Point(19, 38);
			this.mActionOperatorLabel.Name = "mActionOperatorLabel";
			this.mActionOperatorLabel.Size = new System.Drawing.Size(51, 13);
			this.mActionOperatorLabel.TabIndex = 6;
			this.mActionOperatorLabel.Text = "Operator:";
			// 
			// mActionDateLabel
			// 
			this.mActionDateLabel.AutoSize = true;
			this.mActionDateLabel.Location = new System.Drawing.Point(37, 58);
			this.mActionDateLabel.Name = "mActionDateLabel";
			this.mActionDateLabel.Size = new System.Drawing.Size(33, 13);
			this.mActionDateLabel.TabIndex = 7;
			this.mActionDateLabel.Text = "Date:";
			// 
			// mActionName
			// 
			this.mActionName.AutoSize = true;
			this.mActionName.Location = new System.Drawing.Point(76, 18);
			this.mActionName.Name = "mActionName";
			this.mActionName.Size = new System.Drawing.Size(32, 13);
			this.mActionName.TabIndex = 8;
			this.mActionName.Text = "Save";
			// 
			// mActionOperator
			// 
			this.mActionOperator.AutoSize = true;
			this.mActionOperator.Location = new System.Drawing.Point(76, 38);
			this.mActionOperator.Name = "mActionOperator";
			this.mActionOperator.Size = new System.Drawing.Size(48, 13);
			this.mActionOperator.TabIndex = 9;
			this.mActionOperator.Text = "Operator";
			// 
			// mActionDate
			// 
			this.mActionDate.AutoSize = true;
			this.mActionDate.Location = new System.Drawing.Point(76, 58);
			this.mActionDate.Name = "mActionDate";
			this.mActionDate.Size = new System.Drawing.Size(30, 13);
			this.mActionDate.TabIndex = 10;
			this.mActionDate.Text = "Date";
			// 
			// mNextButton
			// 
			this.mNextButton.Location = new System.Drawing.Point(321, 12);
			this.mNextButton.Name = "mNextButton";
			this.mNextButton.Size = new System.Drawing.Size(80, 25);
			this.mNextButton.TabIndex = 1;
			this.mNextButton.Text = "Next";
			this.mNextButton.UseVisualStyleBackColor = true;
			this.mNextButton.Click += new System.EventHandler(this.mNextButton_Click);
			// 
			// mPreviousButton
			// 
			this.mPreviousButton.Location = new System.Drawing.Point(321, 43);
			this.mPreviousButton.Name = "mPreviousButton";
			this.mPreviousButton.Size = new System.Drawing.Size(80, 25);
			this.mPreviousButton.TabIndex = 2;
			this.mPreviousButton.Text = "Previous";
			this.mPreviousButton.UseVisualStyleBackColor = true;
			this.mPreviousButton.Click += new System.EventHandler(this.mPreviousButton_Click);
			// 
			// mAnnotateButton
			// 
			this.mAnnotateButton.Location = new System.Drawing.Point(321, 74);
			this.mAnnotateButton.Name = "mAnnotateButton";
			this.mAnnotateButton.Size = new System.Drawing.Size(80, 25);
			this.mAnnotateButton.TabIndex = 3;
			this.mAnnotateButton.Text = "Annotate...";
			this.mAnnotateButton.UseVisualStyleBackColor = true;
			this.mAnnotateButton.Click += new System.EventHandler(this.mAnnotateButton_Click);
			// 
			// mAnnotationFrame
			// 
			this.mAnnotationFrame.Controls.Add(this.mAnnotatorName);
			this.mAnnotationFrame.Controls.Add(this.mAnnotationDate);
			this.mAnnotationFrame.Controls.Add(this.mAnnotationDateLabel);
			this.mAnnotationFrame.Controls.Add(this.mAnnotatorNameLabel);
			this.mAnnotationFrame.Controls.Add(this.mAnnotationTextBox);
			this.mAnnotationFrame.Location = new System.Drawing.Point(12, 74);
			this.mAnnotationFrame.Name = "mAnnotationFrame";
			this.mAnnotationFrame.Size = new System.Drawing.Size(388, 128);
			this.mAnnotationFrame.TabIndex = 15;
			this.mAnnotationFrame.TabStop = false;
			this.mAnnotationFrame.Text = "Annotation";
			// 
			// mAnnotatorName
			// 
			this.mAnnotatorName.AutoSize = true;
			this.mAnnotatorName.Location = new System.Drawing.Point(87, 85);
			this.mAnnotatorName.Name = "mAnnotatorName";
			this.mAnnotatorName.Size = new System.Drawing.Size(53, 13);
			this.mAnnotatorName.TabIndex = 13;
			this.mAnnotatorName.Text = "Annotator";
			// 
			// mAnnotationDate
			// 
			this.mAnnotationDate.AutoSize = true;
			this.mAnnotationDate.Location = new System.Drawing.Point(87, 105);
			this.mAnnotationDate.Name = "mAnnotationDate";
			this.mAnnotationDate.Size = new System.Drawing.Size(30, 13);
			this.mAnnotationDate.TabIndex = 14;
			this.mAnnotationDate.Text = "Date";
			// 
			// mAnnotationDateLabel
			// 
			this.mAnnotationDateLabel.AutoSize = true;
			this.mAnnotationDateLabel.Location = new System.Drawing.Point(48, 105);
			this.mAnnotationDateLabel.Name = "mAnnotationDateLabel";
			this.mAnnotationDateLabel.Size = new System.Drawing.Size(33, 13);
			this.mAnnotationDateLabel.TabIndex = 12;
			this.mAnnotationDateLabel.Text = "Date:";
			// 
			// mAnnotatorNameLabel
			// 
			this.mAnnotatorNameLabel.AutoSize = true;
			this.mAnnotatorNameLabel.Location = new System.Drawing.Point(7, 85);
			this.mAnnotatorNameLabel.Name = "mAnnotatorNameLabel";
			this.mAnnotatorNameLabel.Size = new System.Drawing.Size(74, 13);
			this.mAnnotatorNameLabel.TabIndex = 11;
			this.mAnnotatorNameLabel.Text = "Annotated By:";
			// 
			// mAnnotationTextBox
			// 
			this.mAnnotationTextBox.Location = new System.Drawing.Point(10, 20);
			this.mAnnotationTextBox.Multiline = true;
			this.mAnnotationTextBox.Name = "mAnnotationTextBox";
			this.mAnnotationTextBox.ReadOnly = true;
			this.mAnnotationTextBox.Size = new System.Drawing.Size(367, 62);
			this.mAnnotationTextBox.TabIndex = 4;
			this.mAnnotationTextBox.Enter += new System.EventHandler(this.mAnnotationTextBox_Enter);
			this.mAnnotationTextBox.Leave += new System.EventHandler(this.mAnnotationTextBox_Leave);
			// 
			// frmActionProperties
			// 
			this.AcceptButton = this.mOKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(413, 247);
			this.Controls.Add(this.mAnnotationFrame);
			this.Controls.Add(this.mAnnotateButton);
			this.Controls.Add(this.mPreviousButton);
			this.Controls.Add(this.mNextButton);
			this.Controls.Add(this.mActionDate);
			this.Controls.Add(this.mActionOperator);
			this.Controls.Add(this.mActionName);
			this.Controls.Add(this.mActionDateLabel);
			this.Controls.Add(this.mActionOperatorLabel);
			this.Controls.Add(this.mActionNameLabel);
			this.Controls.Add(this.mOKButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmActionProperties";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Version Properties";
			this.mAnnotationFrame.ResumeLayout(false);
			this.mAnnotationFrame.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion
	}
}
