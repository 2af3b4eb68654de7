// The host example: starts the add-in in the stand-in Outlook (stubs/) and shows its explorer window.
using System;

static class Program
{
    [STAThread]
    static void Main()
    {
        Outlook.Application app = new Outlook.Application();
        TalbeNex.Connect addin = new TalbeNex.Connect();
        Array custom = new object[0];
        addin.OnConnection(app, Extensibility.ext_ConnectMode.ext_cm_Startup, addin, ref custom);
        addin.OnStartupComplete(ref custom);
        System.Windows.Forms.Application.Run(new Outlook.ExplorerWindow(app.ActiveExplorer()));
        app.Quit();
        addin.OnBeginShutdown(ref custom);
        addin.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
    }
}
