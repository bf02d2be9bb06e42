using System;
using System.Windows.Forms;
using Common.crypto;
using Common.utils;

namespace Login_UI.Forms
{
    /// <summary>
    /// Asks for the exit password before the login window may close.
    /// </summary>
    public partial class Form_Passwd : Form
    {
        /// <summary>
        /// True only after OK with the text equal to the exit password.
        /// </summary>
        public bool IsMatchPasswd { get; private set; }

        public Form_Passwd()
        {
            InitializeComponent();
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            string passwd = Crypto.AESDecrypt256(Utils.ReadRegistry<string>(Form_Login._registry_path, "ExitPassword", string.Empty));
            IsMatchPasswd = textBox_Passwd.Text == passwd;
        }
    }
}
