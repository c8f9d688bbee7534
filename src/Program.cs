using System;
using System.Windows.Forms;

internal static class Program
{
    public static bool StartTray;   // /tray: старт свит в трея (от записа в Run)

    [STAThread]
    static void Main(string[] args)
    {
        StartTray = Array.IndexOf(args, "/tray") >= 0;
        Application.EnableVisualStyles();
        Application.Run(new MainForm());
    }
}
