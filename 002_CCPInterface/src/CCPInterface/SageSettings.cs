/*
 * A modal dialog for editing eleven Sage account values: seven URLs, merchant ID and key,
 * originator ID and EIN. The constructor builds the controls, replaces their bracketed designer
 * captions with display text, fills each box from its arguments and keeps the parent window. OK
 * runs RequiredCheck over nine of the boxes (originator ID and EIN are not checked) and closes
 * with DialogResult.OK only when none is empty. Cancel closes with DialogResult.Cancel. Because
 * the text boxes are internal, code in the same assembly can read the edited values after the
 * dialog closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CCPInterface
{
	public class SageSettings: Form
	{
		#region " Designer Code "

		private const int SAGE_VAULT_ID = 6;
		/// <summary>
		/// Owner window for the required-field message box, so the warning is shown over the
		/// caller's window.
		/// </summary>
		private System.Windows.Forms.IWin32Window _frmParent;
		internal DG.Controls.DGTextbox txtMerchantKey;
		internal DG.Controls.DGTextbox txtMerchantID;
		internal DG.Controls.DGTextbox txtVaultURL;
		private DG.Controls.DGLabel lblMerchantKey;
		private DG.Controls.DGLabel lblMerchantID;
		private DG.Controls.DGLabel lblVaultURL;

		//Form overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			// Components are released only on an explicit Dispose, not from the finalizer path.
			if (disposing)
			{
				if ((components != null))
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;

		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		private DG.Controls.DGButton cmdCancel;

		private DG.Controls.DGButton cmdOK;
		internal DG.Controls.DGTextbox txtCCVaultTransURL;
		private DG.Controls.DGLabel lblCCVaultTransURL;
		internal DG.Controls.DGTextbox txtHostedPaymentsURL;
		private DG.Controls.DGLabel lblHostedPaymentsURL;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private DG.Controls.DGLabel lblACHVaultTransURL;
		private DG.Controls.DGLabel lblTransURL;
		private DG.Controls.DGLabel lblReportingURL;
		internal DG.Controls.DGTextbox txtReportingURL;
		internal DG.Controls.DGTextbox txtTransURL;
		internal DG.Controls.DGTextbox txtACHVaultTransURL;
		internal DG.Controls.DGTextbox txtOriginatorID;
		private DG.Controls.DGLabel lblOriginatorID;
		internal DG.Controls.DGTextbox txtEIN;
		private DG.Controls.DGLabel lblEIN;
		internal DG.Controls.DGTextbox txtBankcardRootURL;


		private DG.Controls.DGLabel lblBankcardRootURL;
		/// <summary>
		/// Labels sit in column 0 and text boxes span columns 1–2 of the table. The URLs fill rows
		/// 0–6 and the account fields fill rows 9–12, with rows 7 and 8 left empty as a gap. OK and
		/// Cancel share row 13. The bracketed captions set here are all overwritten by Localize.
		/// </summary>
		private void InitializeComponent()
		{
			this.cmdCancel = new DG.Controls.DGButton();
			this.cmdOK = new DG.Controls.DGButton();
			this.txtMerchantKey = new DG.Controls.DGTextbox();
			this.txtMerchantID = new DG.Controls.DGTextbox();
			this.txtVaultURL = new DG.Controls.DGTextbox();
			this.lblMerchantKey = new DG.Controls.DGLabel();
			this.lblMerchantID = new DG.Controls.DGLabel();
			this.lblVaultURL = new DG.Controls.DGLabel();
			this.txtCCVaultTransURL = new DG.Controls.DGTextbox();
			this.lblCCVaultTransURL = new DG.Controls.DGLabel();
			this.txtHostedPaymentsURL = new DG.Controls.DGTextbox();
			this.lblHostedPaymentsURL = new DG.Controls.DGLabel();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.txtBankcardRootURL = new DG.Controls.DGTextbox();
			this.txtEIN = new DG.Controls.DGTextbox();
			this.txtOriginatorID = new DG.Controls.DGTextbox();
			this.txtReportingURL = new DG.Controls.DGTextbox();
			this.txtTransURL = new DG.Controls.DGTextbox();
			this.txtACHVaultTransURL = new DG.Controls.DGTextbox();
			this.lblACHVaultTransURL = new DG.Controls.DGLabel();
			this.lblTransURL = new DG.Controls.DGLabel();
			this.lblReportingURL = new DG.Controls.DGLabel();
			this.lblOriginatorID = new DG.Controls.DGLabel();
			this.lblEIN = new DG.Controls.DGLabel();
			this.lblBankcardRootURL = new DG.Controls.DGLabel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			//
			//cmdCancel
			//
			this.cmdCancel.Anchor = (AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right));
			this.cmdCancel.AutoSize = true;
			this.cmdCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.FlatStyle = FlatStyle.System;
			this.cmdCancel.Location = new System.Drawing.Point(610, 288);
			this.cmdCancel.Margin = new Padding(6, 15, 0, 0);
			this.cmdCancel.MaximumSize = new Size(0, 24);
			this.cmdCancel.MinimumSize = new Size(70, 24);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.RightToView = 0L;
			this.cmdCancel.Size = new Size(70, 24);
			this.cmdCancel.TabIndex = 21;
			this.cmdCancel.Text = "[Cancel]";
			this.cmdCancel.UseVisualStyleBackColor = true;
			this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			//
			//cmdOK
			//
			this.cmdOK.Anchor = (AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right));
			this.cmdOK.AutoSize = true;
			this.cmdOK.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.cmdOK.FlatStyle = FlatStyle.System;
			this.cmdOK.Location = new System.Drawing.Point(534, 288);
			this.cmdOK.Margin = new Padding(6, 15, 0, 0);
			this.cmdOK.MaximumSize = new Size(0, 24);
			this.cmdOK.MinimumSize = new Size(70, 24);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.RightToView = 0L;
			this.cmdOK.Size = new Size(70, 24);
			this.cmdOK.TabIndex = 20;
			this.cmdOK.Text = "[OK]";
			this.cmdOK.UseVisualStyleBackColor = true;
			this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
			//
			//txtMerchantKey
			//
			this.tableLayoutPanel1.SetColumnSpan(this.txtMerchantKey, 2);
			this.txtMerchantKey.Location = new System.Drawing.Point(195, 204);
			this.txtMerchantKey.Margin = new Padding(0);
			this.txtMerchantKey.Name = "txtMerchantKey";
			this.txtMerchantKey.RightToModify = 0L;
			this.txtMerchantKey.RightToView = 0L;
			this.txtMerchantKey.Size = new Size(485, 21);
			this.txtMerchantKey.TabIndex = 15;
			//
			//txtMerchantID
			//
			this.tableLayoutPanel1.SetColumnSpan(this.txtMerchantID, 2);
			this.txtMerchantID.Location = new System.Drawing.Point(195, 181);
			this.txtMerchantID.Margin = new Padding(0);
			this.txtMerchantID.Name = "txtMerchantID";
			this.txtMerchantID.RightToModify = 0L;
			this.txtMerchantID.RightToView = 0L;
			this.txtMerchantID.Size = new Size(485, 21);
			this.txtMerchantID.TabIndex = 13;
			//
			//txtVaultURL
			//
			this.tableLayoutPanel1.SetColumnSpan(this.txtVaultURL, 2);
			this.txtVaultURL.Location = new System.Drawing.Point(195, 0);
			this.txtVaultURL.Margin = new Padding(0);
			this.txtVaultURL.Name = "txtVaultURL";
			this.txtVaultURL.RightToModify = 0L;
			this.txtVaultURL.RightToView = 0L;
			this.txtVaultURL.Size = new Size(485, 21);
			this.txtVaultURL.TabIndex = 1;
			//
			//lblMerchantKey
			//
			this.lblMerchantKey.AutoSize = true;
			this.lblMerchantKey.Location = new System.Drawing.Point(0, 206);
			this.lblMerchantKey.Margin = new Padding(0, 2, 0, 0);
			this.lblMerchantKey.Name = "lblMerchantKey";
			this.lblMerchantKey.Padding = new Padding(0, 0, 6, 0);
			this.lblMerchantKey.Required = true;
			this.lblMerchantKey.ReserveSpace = true;
			this.lblMerchantKey.RightToModify = 0L;
			this.lblMerchantKey.RightToView = 0L;
			this.lblMerchantKey.Size = new Size(96, 17);
			this.lblMerchantKey.TabIndex = 14;
			this.lblMerchantKey.Text = "[Merchant key:]";
			this.lblMerchantKey.WordWrapWidth = 0;
			//
			//lblMerchantID
			//
			this.lblMerchantID.AutoSize = true;
			this.lblMerchantID.Location = new System.Drawing.Point(0, 183);
			this.lblMerchantID.Margin = new Padding(0, 2, 0, 0);
			this.lblMerchantID.Name = "lblMerchantID";
			this.lblMerchantID.Padding = new Padding(0, 0, 6, 0);
			this.lblMerchantID.Required = true;
			this.lblMerchantID.ReserveSpace = true;
			this.lblMerchantID.RightToModify = 0L;
			this.lblMerchantID.RightToView = 0L;
			this.lblMerchantID.Size = new Size(90, 17);
			this.lblMerchantID.TabIndex = 12;
			this.lblMerchantID.Text = "[Merchant ID:]";
			this.lblMerchantID.WordWrapWidth = 0;
			//
			//lblVaultURL
			//
			this.lblVaultURL.AutoSize = true;
			this.lblVaultURL.Location = new System.Drawing.Point(0, 2);
			this.lblVaultURL.Margin = new Padding(0, 2, 0, 0);
			this.lblVaultURL.Name = "lblVaultURL";
			this.lblVaultURL.Padding = new Padding(0, 0, 6, 0);
			this.lblVaultURL.Required = true;
			this.lblVaultURL.ReserveSpace = true;
			this.lblVaultURL.RightToModify = 0L;
			this.lblVaultURL.RightToView = 0L;
			this.lblVaultURL.Size = new Size(77, 17);
			this.lblVaultURL.TabIndex = 0;
			this.lblVaultURL.Text = "[&Vault URL:]";
			this.lblVaultURL.WordWrapWidth = 0;
			//
			//txtCCVaultTransURL
			//
			this.tableLayoutPanel1.SetColumnSpan(this.txtCCVaultTransURL, 2);
			this.txtCCVaultTransURL.Location = new System.Drawing.Point(195, 23);
			this.txtCCVaultTransURL.Margin = new Padding(0);
			this.txtCCVaultTransURL.Name = "txtCCVaultTransURL";
			this.txtCCVaultTransURL.RightToModify = 0L;
			this.txtCCVaultTransURL.RightToView = 0L;
			this.txtCCVaultTransURL.Size = new Size(485, 21);
			this.txtCCVaultTransURL.TabIndex = 3;
			//
			//lblCCVaultTransURL
			//
			this.lblCCVaultTransURL.AutoSize = true;
			this.lblCCVaultTransURL.Location = new System.Drawing.Point(0, 25);
			this.lblCCVaultTransURL.Margin = new Padding(0, 2, 0, 0);
			this.lblCCVaultTransURL.Name = "lblCCVaultTransURL";
			this.lblCCVaultTransURL.Padding = new Padding(0, 0, 6, 0);
			this.lblCCVaultTransURL.Required = true;
			this.lblCCVaultTransURL.ReserveSpace = true;
			this.lblCCVaultTransURL.RightToModify = 0L;
			this.lblCCVaultTransURL.RightToView = 0L;
			this.lblCCVaultTransURL.Size = new Size(195, 17);
			this.lblCCVaultTransURL.TabIndex = 2;
			this.lblCCVaultTransURL.Text = "[&Credit card vault transactions URL:]";
			this.lblCCVaultTransURL.WordWrapWidth = 0;
			//
			//txtHostedPaymentsURL
			//
			this.tableLayoutPanel1.SetColumnSpan(this.txtHostedPaymentsURL, 2);
			this.txtHostedPaymentsURL.Location = new System.Drawing.Point(195, 115);
			this.txtHostedPaymentsURL.Margin = new Padding(0, 0, 0, 20);
			this.txtHostedPaymentsURL.Name = "txtHostedPaymentsURL";
			this.txtHostedPaymentsURL.RightToModify = 0L;
			this.txtHostedPaymentsURL.RightToView = 0L;
			this.txtHostedPaymentsURL.Size = new Size(485, 21);
			this.txtHostedPaymentsURL.TabIndex = 11;
			//
			//lblHostedPaymentsURL
			//
			this.lblHostedPaymentsURL.AutoSize = true;
			this.lblHostedPaymentsURL.Location = new System.Drawing.Point(0, 117);
			this.lblHostedPaymentsURL.Margin = new Padding(0, 2, 0, 0);
			this.lblHostedPaymentsURL.Name = "lblHostedPaymentsURL";
			this.lblHostedPaymentsURL.Padding = new Padding(0, 0, 6, 0);
			this.lblHostedPaymentsURL.Required = true;
			this.lblHostedPaymentsURL.ReserveSpace = true;
			this.lblHostedPaymentsURL.RightToModify = 0L;
			this.lblHostedPaymentsURL.RightToView = 0L;
			this.lblHostedPaymentsURL.Size = new Size(127, 17);
			this.lblHostedPaymentsURL.TabIndex = 10;
			this.lblHostedPaymentsURL.Text = "[&Sage Exchange URL:]";
			this.lblHostedPaymentsURL.WordWrapWidth = 0;
			//
			//tableLayoutPanel1
			//
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.txtBankcardRootURL, 1, 6);
			this.tableLayoutPanel1.Controls.Add(this.lblBankcardRootURL, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this.txtEIN, 1, 12);
			this.tableLayoutPanel1.Controls.Add(this.txtOriginatorID, 1, 11);
			this.tableLayoutPanel1.Controls.Add(this.txtReportingURL, 1, 4);
			this.tableLayoutPanel1.Controls.Add(this.txtTransURL, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.txtACHVaultTransURL, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.cmdCancel, 2, 13);
			this.tableLayoutPanel1.Controls.Add(this.cmdOK, 1, 13);
			this.tableLayoutPanel1.Controls.Add(this.lblVaultURL, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.txtHostedPaymentsURL, 1, 5);
			this.tableLayoutPanel1.Controls.Add(this.txtVaultURL, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.txtMerchantKey, 1, 10);
			this.tableLayoutPanel1.Controls.Add(this.lblHostedPaymentsURL, 0, 5);
			this.tableLayoutPanel1.Controls.Add(this.lblMerchantKey, 0, 10);
			this.tableLayoutPanel1.Controls.Add(this.txtMerchantID, 1, 9);
			this.tableLayoutPanel1.Controls.Add(this.lblCCVaultTransURL, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.txtCCVaultTransURL, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.lblMerchantID, 0, 9);
			this.tableLayoutPanel1.Controls.Add(this.lblACHVaultTransURL, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.lblTransURL, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.lblReportingURL, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.lblOriginatorID, 0, 11);
			this.tableLayoutPanel1.Controls.Add(this.lblEIN, 0, 12);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(10, 11);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 14;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 23.0f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20.0f));
			this.tableLayoutPanel1.Size = new Size(680, 312);
			this.tableLayoutPanel1.TabIndex = 0;
			//
			//txtBankcardRootURL
			//
			this.tableLayoutPanel1.SetColumnSpan(this.txtBankcardRootURL, 2);
			this.txtBankcardRootURL.Location = new System.Drawing.Point(195, 138);
			this.txtBankcardRootURL.Margin = new Padding(0);
			this.txtBankcardRootURL.Name = "txtBankcardRootURL";
			this.txtBankcardRootURL.RightToModify = 0L;
			this.txtBankcardRootURL.RightToView = 0L;
			this.txtBankcardRootURL.Size = new Size(485, 21);
			this.txtBankcardRootURL.TabIndex = 24;
			//
			//lblBankcardRootURL
			//
			this.lblBankcardRootURL.AutoSize = true;
			this.lblBankcardRootURL.Location = new System.Drawing.Point(0, 140);
			this.lblBankcardRootURL.Margin = new Padding(0, 2, 0, 0);
			this.lblBankcardRootURL.Name = "lblBankcardRootURL";
			this.lblBankcardRootURL.Padding = new Padding(0, 0, 6, 0);
			this.lblBankcardRootURL.Required = true;
			this.lblBankcardRootURL.ReserveSpace = true;
			this.lblBankcardRootURL.RightToModify = 0L;
			this.lblBankcardRootURL.RightToView = 0L;
			this.lblBankcardRootURL.Size = new Size(123, 17);
			this.lblBankcardRootURL.TabIndex = 22;
			this.lblBankcardRootURL.Text = "[Bankcard Root URL:]";
			this.lblBankcardRootURL.WordWrapWidth = 0;
			//
			//txtEIN
			//
			this.tableLayoutPanel1.SetColumnSpan(this.txtEIN, 2);
			this.txtEIN.Location = new System.Drawing.Point(195, 250);
			this.txtEIN.Margin = new Padding(0);
			this.txtEIN.Name = "txtEIN";
			this.txtEIN.RightToModify = 0L;
			this.txtEIN.RightToView = 0L;
			this.txtEIN.Size = new Size(485, 21);
			this.txtEIN.TabIndex = 19;
			//
			//txtOriginatorID
			//
			this.tableLayoutPanel1.SetColumnSpan(this.txtOriginatorID, 2);
			this.txtOriginatorID.Location = new System.Drawing.Point(195, 227);
			this.txtOriginatorID.Margin = new Padding(0);
			this.txtOriginatorID.Name = "txtOriginatorID";
			this.txtOriginatorID.RightToModify = 0L;
			this.txtOriginatorID.RightToView = 0L;
			this.txtOriginatorID.Size = new Size(485, 21);
			this.txtOriginatorID.TabIndex = 17;
			//
			//txtReportingURL
			//
			this.tableLayoutPanel1.SetColumnSpan(this.txtReportingURL, 2);
			this.txtReportingURL.Location = new System.Drawing.Point(195, 92);
			this.txtReportingURL.Margin = new Padding(0);
			this.txtReportingURL.Name = "txtReportingURL";
			this.txtReportingURL.RightToModify = 0L;
			this.txtReportingURL.RightToView = 0L;
			this.txtReportingURL.Size = new Size(485, 21);
			this.txtReportingURL.TabIndex = 9;
			//
			//txtTransURL
			//
			this.tableLayoutPanel1.SetColumnSpan(this.txtTransURL, 2);
			this.txtTransURL.Location = new System.Drawing.Point(195, 69);
			this.txtTransURL.Margin = new Padding(0);
			this.txtTransURL.Name = "txtTransURL";
			this.txtTransURL.RightToModify = 0L;
			this.txtTransURL.RightToView = 0L;
			this.txtTransURL.Size = new Size(485, 21);
			this.txtTransURL.TabIndex = 7;
			//
			//txtACHVaultTransURL
			//
			this.tableLayoutPanel1.SetColumnSpan(this.txtACHVaultTransURL, 2);
			this.txtACHVaultTransURL.Location = new System.Drawing.Point(195, 46);
			this.txtACHVaultTransURL.Margin = new Padding(0);
			this.txtACHVaultTransURL.Name = "txtACHVaultTransURL";
			this.txtACHVaultTransURL.RightToModify = 0L;
			this.txtACHVaultTransURL.RightToView = 0L;
			this.txtACHVaultTransURL.Size = new Size(485, 21);
			this.txtACHVaultTransURL.TabIndex = 5;
			//
			//lblACHVaultTransURL
			//
			this.lblACHVaultTransURL.AutoSize = true;
			this.lblACHVaultTransURL.Location = new System.Drawing.Point(0, 48);
			this.lblACHVaultTransURL.Margin = new Padding(0, 2, 0, 0);
			this.lblACHVaultTransURL.Name = "lblACHVaultTransURL";
			this.lblACHVaultTransURL.Padding = new Padding(0, 0, 6, 0);
			this.lblACHVaultTransURL.Required = true;
			this.lblACHVaultTransURL.ReserveSpace = true;
			this.lblACHVaultTransURL.RightToModify = 0L;
			this.lblACHVaultTransURL.RightToView = 0L;
			this.lblACHVaultTransURL.Size = new Size(163, 17);
			this.lblACHVaultTransURL.TabIndex = 4;
			this.lblACHVaultTransURL.Text = "[&ACH vault transactions URL:]";
			this.lblACHVaultTransURL.WordWrapWidth = 0;
			//
			//lblTransURL
			//
			this.lblTransURL.AutoSize = true;
			this.lblTransURL.Location = new System.Drawing.Point(0, 71);
			this.lblTransURL.Margin = new Padding(0, 2, 0, 0);
			this.lblTransURL.Name = "lblTransURL";
			this.lblTransURL.Padding = new Padding(0, 0, 6, 0);
			this.lblTransURL.Required = true;
			this.lblTransURL.ReserveSpace = true;
			this.lblTransURL.RightToModify = 0L;
			this.lblTransURL.RightToView = 0L;
			this.lblTransURL.Size = new Size(114, 17);
			this.lblTransURL.TabIndex = 6;
			this.lblTransURL.Text = "[&Transactions URL:]";
			this.lblTransURL.WordWrapWidth = 0;
			//
			//lblReportingURL
			//
			this.lblReportingURL.AutoSize = true;
			this.lblReportingURL.Location = new System.Drawing.Point(0, 94);
			this.lblReportingURL.Margin = new Padding(0, 2, 0, 0);
			this.lblReportingURL.Name = "lblReportingURL";
			this.lblReportingURL.Padding = new Padding(0, 0, 6, 0);
			this.lblReportingURL.Required = true;
			this.lblReportingURL.ReserveSpace = true;
			this.lblReportingURL.RightToModify = 0L;
			this.lblReportingURL.RightToView = 0L;
			this.lblReportingURL.Size = new Size(100, 17);
			this.lblReportingURL.TabIndex = 8;
			this.lblReportingURL.Text = "[&Reporting URL:]";
			this.lblReportingURL.WordWrapWidth = 0;
			//
			//lblOriginatorID
			//
			this.lblOriginatorID.AutoSize = true;
			this.lblOriginatorID.Location = new System.Drawing.Point(0, 229);
			this.lblOriginatorID.Margin = new Padding(0, 2, 0, 0);
			this.lblOriginatorID.Name = "lblOriginatorID";
			this.lblOriginatorID.Padding = new Padding(0, 0, 6, 0);
			this.lblOriginatorID.Required = false;
			this.lblOriginatorID.ReserveSpace = true;
			this.lblOriginatorID.RightToModify = 0L;
			this.lblOriginatorID.RightToView = 0L;
			this.lblOriginatorID.Size = new Size(93, 17);
			this.lblOriginatorID.TabIndex = 16;
			this.lblOriginatorID.Text = "[Originator ID:]";
			this.lblOriginatorID.WordWrapWidth = 0;
			//
			//lblEIN
			//
			this.lblEIN.AutoSize = true;
			this.lblEIN.Location = new System.Drawing.Point(0, 252);
			this.lblEIN.Margin = new Padding(0, 2, 0, 0);
			this.lblEIN.Name = "lblEIN";
			this.lblEIN.Padding = new Padding(0, 0, 6, 0);
			this.lblEIN.Required = false;
			this.lblEIN.ReserveSpace = true;
			this.lblEIN.RightToModify = 0L;
			this.lblEIN.RightToView = 0L;
			this.lblEIN.Size = new Size(48, 17);
			this.lblEIN.TabIndex = 18;
			this.lblEIN.Text = "[EIN:]";
			this.lblEIN.WordWrapWidth = 0;
			//
			//SageSettings
			//
			this.AcceptButton = this.cmdOK;
			this.AutoScaleDimensions = new SizeF(6.0f, 13.0f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new Size(801, 409);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)0));
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SageSettings";
			this.Padding = new Padding(10, 20, 10, 10);
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Sage Settings";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
			
		}
		#endregion

		#region	" Methods "

		internal SageSettings(string sVaultURL, string sCreditCardVaultTransURL, string sACHVaultTransURL, string sTransURL, string sReportingURL, string sHostedPaymentsURL, string sBankcardRootURL, string sMerchantID, string sMerchantKey, string sOriginatorID, string sEIN, System.Windows.Forms.IWin32Window frmParent)
		{
			// The controls are null until InitializeComponent creates them, so this call must come
			// before Localize and the Text assignments below.
			InitializeComponent();

			// Runs before the values are loaded so that only the captions change, not the field
			// contents.
			this.Localize();

			this.txtVaultURL.Text = sVaultURL;
			this.txtCCVaultTransURL.Text = sCreditCardVaultTransURL;
			this.txtACHVaultTransURL.Text = sACHVaultTransURL;
			this.txtTransURL.Text = sTransURL;
			this.txtReportingURL.Text = sReportingURL;
			this.txtHostedPaymentsURL.Text = sHostedPaymentsURL;
			this.txtBankcardRootURL.Text = sBankcardRootURL;
			this.txtMerchantID.Text = sMerchantID;
			this.txtMerchantKey.Text = sMerchantKey;
			this.txtOriginatorID.Text = sOriginatorID;
			this.txtEIN.Text = sEIN;
			_frmParent = frmParent;
		}

		private void cmdCancel_Click(object eventSender, System.EventArgs eventArgs) 
		{
			// The designer already gives this button DialogResult.Cancel and makes it the form's
			// CancelButton, so Escape takes the same path.
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}

		private void cmdOK_Click(object eventSender, EventArgs eventArgs)
		{
			// RequiredCheck returns true when something is missing. It has already shown the
			// message and moved focus, so the handler just stays open.
			if (this.RequiredCheck())
			{
				//A required field was missing. Don't allow the form to close.
				return;
			}

			// cmdOK has no designer DialogResult, so the form stays open unless this line runs.
			// Enter reaches this handler through AcceptButton.
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Checks the nine required boxes in the form's visual order and adds a line to the message
		/// for each exact empty string. Text that is only spaces passes. For example, if Vault URL
		/// and Merchant key are empty, both lines are listed, focus goes to txtVaultURL and the
		/// method returns true.
		/// </summary>
		private bool RequiredCheck()
		{
			bool bRequiredCheck = false;
			string sRequiredString = "The following fields are required:" + "\r\n\r\n";
			// Makes sure only the first empty box found is remembered for focus.
			bool bFirstRequired = false;
			Control ctlRequired = null;

			if (this.txtVaultURL.Text == "")
			{
				sRequiredString += " - Vault URL" + "\r\n";
				if (bFirstRequired == false)
				{
					ctlRequired = txtVaultURL;
					bFirstRequired = true;
				}
				bRequiredCheck = true;
			}

			if (this.txtCCVaultTransURL.Text == "")
			{
				sRequiredString += " - Credit card vault transactions URL" + "\r\n";
				if (bFirstRequired == false)
				{
					ctlRequired = txtCCVaultTransURL;
					bFirstRequired = true;
				}
				bRequiredCheck = true;
			}

			if (this.txtACHVaultTransURL.Text == "")
			{
				sRequiredString += " - ACH vault transactions URL" + "\r\n";
				if (bFirstRequired == false)
				{
					ctlRequired = txtACHVaultTransURL;
					bFirstRequired = true;
				}
				bRequiredCheck = true;
			}

			if (this.txtTransURL.Text == "")
			{
				sRequiredString += " - Transactions URL" + "\r\n";
				if (bFirstRequired == false)
				{
					ctlRequired = txtTransURL;
					bFirstRequired = true;
				}
				bRequiredCheck = true;
			}

			if (this.txtReportingURL.Text == "")
			{
				sRequiredString += " - Reporting URL" + "\r\n";
				if (bFirstRequired == false)
				{
					ctlRequired = txtReportingURL;
					bFirstRequired = true;
				}
				bRequiredCheck = true;
			}

			if (this.txtHostedPaymentsURL.Text == "")
			{
				sRequiredString += " - Hosted payments URL" + "\r\n";
				if (bFirstRequired == false)
				{
					ctlRequired = txtHostedPaymentsURL;
					bFirstRequired = true;
				}
				bRequiredCheck = true;
			}
			
			if (this.txtBankcardRootURL.Text == "")
			{
				sRequiredString += " - Bankcard Root URL" + "\r\n";
				if (bFirstRequired == false)
				{
					ctlRequired = txtBankcardRootURL;
					bFirstRequired = true;
				}
				bRequiredCheck = true;
			}

			if (this.txtMerchantID.Text == "")
			{
				sRequiredString += " - Merchant ID" + "\r\n";
				if (bFirstRequired == false)
				{
					ctlRequired = txtMerchantID;
					bFirstRequired = true;
				}
				bRequiredCheck = true;
			}

			if (this.txtMerchantKey.Text == "")
			{
				sRequiredString += " - Merchant key" + "\r\n";
				if (bFirstRequired == false)
				{
					ctlRequired = txtMerchantKey;
					bFirstRequired = true;
				}
				bRequiredCheck = true;
			}

			if (bRequiredCheck == true)
			{
				System.Windows.Forms.MessageBox.Show(_frmParent, sRequiredString, "Attention required", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
				// ctlRequired cannot be null here, because every branch that sets bRequiredCheck
				// also sets it on the first hit.
				ctlRequired.Focus();
			}

			return bRequiredCheck;
		}

		/// <summary>
		/// The debugger steps over this method instead of into it.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough()]
		private void Localize()
		{
			// In each caption, "&" marks the Alt-key mnemonic. Each label's TabIndex is one below
			// its text box's, so the mnemonic moves focus into that box.
			this.Text = "Sage account settings";
			this.cmdOK.Text = "OK";
			this.cmdCancel.Text = "Cancel";
			this.lblVaultURL.Text = "&Vault URL:";
			this.lblCCVaultTransURL.Text = "&Credit card vault transactions URL:";
			this.lblACHVaultTransURL.Text = "&ACH vault transactions URL:";
			this.lblTransURL.Text = "&Transactions URL:";
			this.lblReportingURL.Text = "&Reporting URL:";
			this.lblHostedPaymentsURL.Text = "&Sage Exchange URL:";
			this.lblBankcardRootURL.Text = "&Bankcard Root URL:";
			this.lblMerchantID.Text = "&Merchant ID:";
			this.lblMerchantKey.Text = "Merchant &key:";
			this.lblOriginatorID.Text = "&Originator ID:";
			this.lblEIN.Text = "&EIN:";
		}
		#endregion
	}
}
