/*
 * A Windows Forms window with two buttons whose click handlers each loop without end, opening a
 * SharePoint site and reading the child-web count of every web in its AllWebs collection. Only the
 * handler behind the "Good Code" button disposes the site and webs it opens.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.SharePoint;

namespace MemoryMgm
{
	public class FrmMemoryMgm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnBadCode;
		private System.Windows.Forms.Button btnGoodCode;
	
		/// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.btnBadCode = new System.Windows.Forms.Button();
			this.btnGoodCode = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnBadCode
			// 
			this.btnBadCode.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(192)), ((System.Byte)(192)));
			this.btnBadCode.Location = new System.Drawing.Point(171, 34);
			this.btnBadCode.Name = "btnBadCode";
			this.btnBadCode.Size = new System.Drawing.Size(75, 23);
			this.btnBadCode.TabIndex = 0;
			this.btnBadCode.Text = "Bad Code";
			this.btnBadCode.UseVisualStyleBackColor = false;
			this.btnBadCode.Click += new System.EventHandler(this.btnBadCode_Click);
			// 
			// btnGoodCode
			// 
			this.btnGoodCode.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(255)), ((System.Byte)(192)));
			this.btnGoodCode.Location = new System.Drawing.Point(48, 34);
			this.btnGoodCode.Name = "btnGoodCode";
			this.btnGoodCode.Size = new System.Drawing.Size(75, 23);
			this.btnGoodCode.TabIndex = 1;
			this.btnGoodCode.Text = "Good Code";
			this.btnGoodCode.UseVisualStyleBackColor = false;
			this.btnGoodCode.Click += new System.EventHandler(this.btnGoodCode_Click);
			// 
			// FrmMemoryMgm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(292, 88);
			this.Controls.Add(this.btnGoodCode);
			this.Controls.Add(this.btnBadCode);
			this.Name = "FrmMemoryMgm";
			this.Text = "SP Memory Management";
			this.ResumeLayout(false);
		}
		#endregion

		private System.ComponentModel.IContainer components = null;

		public FrmMemoryMgm()
		{
			InitializeComponent();
		}

		private void btnBadCode_Click(object sender, System.EventArgs e)
		{
			while (true)
			{
				SPSite mySite = new SPSite("http://demo-server.example:48279");

				SPWebCollection webColl = mySite.AllWebs;
				for (int iWeb = 0; iWeb < webColl.Count; iWeb++)
				{
					SPWeb web = webColl[iWeb];
					int i = web.Webs.Count;
				}
			}
		}

		private void btnGoodCode_Click(object sender, System.EventArgs e)
		{
			while (true)
			{
				// The using block disposes the SPSite at the end of each outer pass, even if
				// enumeration throws.
				using (SPSite mySite = new SPSite("http://demo-server.example:48279"))
				{
					SPWebCollection webColl;

					webColl = mySite.AllWebs;
					for (int iWeb = 0; iWeb < webColl.Count; iWeb++)
					{
						SPWeb web = webColl[iWeb];
						int i = web.Webs.Count;
						// Each SPWeb taken from the indexer is disposed once its subweb count is
						// read, before the next index is fetched.
						web.Dispose();
					}
				}
			}
		}
	}
}
