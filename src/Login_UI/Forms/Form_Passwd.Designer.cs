using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Login_UI.Forms
{
    partial class Form_Passwd
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            textBox_Passwd = new TextBox();
            button_OK = new Button();
            button_Cancel = new Button();
            SuspendLayout();
            // 
            // textBox_Passwd
            // 
            textBox_Passwd.Location = new Point(12, 12);
            textBox_Passwd.Name = "textBox_Passwd";
            textBox_Passwd.Size = new Size(260, 23);
            textBox_Passwd.TabIndex = 0;
            textBox_Passwd.UseSystemPasswordChar = true;
            // 
            // button_OK
            // 
            button_OK.DialogResult = DialogResult.OK;
            button_OK.Location = new Point(116, 44);
            button_OK.Name = "button_OK";
            button_OK.Size = new Size(75, 25);
            button_OK.TabIndex = 1;
            button_OK.Text = "OK";
            button_OK.Click += new System.EventHandler(button_OK_Click);
            // 
            // button_Cancel
            // 
            button_Cancel.DialogResult = DialogResult.Cancel;
            button_Cancel.Location = new Point(197, 44);
            button_Cancel.Name = "button_Cancel";
            button_Cancel.Size = new Size(75, 25);
            button_Cancel.TabIndex = 2;
            button_Cancel.Text = "Cancel";
            // 
            // Form_Passwd
            // 
            AcceptButton = button_OK;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = button_Cancel;
            ClientSize = new Size(284, 81);
            Controls.Add(textBox_Passwd);
            Controls.Add(button_OK);
            Controls.Add(button_Cancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form_Passwd";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Password";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private TextBox textBox_Passwd;
        private Button button_OK;
        private Button button_Cancel;
    }
}
