using System;
using System.Linq;
using System.Windows.Forms;
using Login_UI.Forms;

namespace Login_UI
{
    static class Program
    {
        /// <summary>
        /// Login_UI.exe [url] [--dev]: the url overrides the Url setting; --dev turns on dev mode.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string url = args.FirstOrDefault(arg => arg != "--dev");
            Application.Run(new Form_Login(url, args.Contains("--dev")));
        }
    }
}
