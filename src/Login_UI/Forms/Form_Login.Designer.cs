using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Common.utils;

namespace Login_UI.Forms
{
    partial class Form_Login : global::System.Windows.Forms.Form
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
            components = new Container();
            webView2 = new Microsoft.Web.WebView2.WinForms.WebView2();
            contextMenuStrip = new ContextMenuStrip(components);
            toolStripMenuItem_Exit = new ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)webView2).BeginInit();
            contextMenuStrip.SuspendLayout();
            SuspendLayout();
            // 
            // webView2
            // 
            webView2.AllowExternalDrop = true;
            webView2.ContextMenuStrip = contextMenuStrip;
            webView2.CreationProperties = null;
            webView2.DefaultBackgroundColor = Color.White;
            webView2.Dock = DockStyle.Fill;
            webView2.Location = new Point(0, 0);
            webView2.Name = "webView2";
            webView2.Size = new Size(984, 768);
            webView2.TabIndex = 0;
            webView2.ZoomFactor = 1D;
            webView2.NavigationStarting += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs>(browser_NavigationStarting);
            webView2.NavigationCompleted += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(browser_NavigationCompleted);
            webView2.MouseDown += new MouseEventHandler(Form_Login_MouseDown);
            webView2.MouseMove += new MouseEventHandler(Form_Login_MouseMove);
            // 
            // contextMenuStrip
            // 
            contextMenuStrip.Items.AddRange(new ToolStripItem[] { toolStripMenuItem_Exit });
            contextMenuStrip.Name = "contextMenuStrip";
            contextMenuStrip.Size = new Size(94, 26);
            // 
            // toolStripMenuItem_Exit
            // 
            toolStripMenuItem_Exit.Name = "toolStripMenuItem_Exit";
            toolStripMenuItem_Exit.Size = new Size(93, 22);
            toolStripMenuItem_Exit.Text = "Exit";
            toolStripMenuItem_Exit.Click += new System.EventHandler(this.OnExitClick);
            // 
            // Form_Login
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(984, 768);
            Controls.Add(webView2);
            FormBorderStyle = FormBorderStyle.Fixed3D;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form_Login";
            Opacity = 0D;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Login_UI";
            FormClosing += On_Closing;
            Load += new System.EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)webView2).EndInit();
            contextMenuStrip.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private Microsoft.Web.WebView2.WinForms.WebView2 webView2;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem toolStripMenuItem_Exit;
    }
}
