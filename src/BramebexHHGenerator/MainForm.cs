namespace BramebexHHGenerator
{
    using System;
    using System.Windows.Forms;
    using Connections;
    using Unity;

    /// <summary>
    /// The main window: while it is open, the web client's messages are read.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// The web-client connection.
        /// </summary>
        private readonly IConnection connection;

        public MainForm()
        {
            this.Text = Application.ProductName;
            this.connection = Bootstrapper.Configure().Resolve<IConnection>();
            this.connection.Connect();
        }

        /// <summary>
        /// Today's date as a yyyyMMdd number, which a license entry's number must exceed.
        /// </summary>
        public static int FQIeARJBUL()
        {
            DateTime today = DateTime.Today;
            return (today.Year * 10000) + (today.Month * 100) + today.Day;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            this.connection.Disconnect();
            base.OnFormClosed(e);
        }
    }
}
