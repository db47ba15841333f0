/*
 * Holds the single ROM object and the room being edited as static state shared by the form and the
 * tests, then runs the main window.
 */
using System;
using System.Windows.Forms;
namespace ZeldaEditCSharp
{
    enum MapType
    {
        MAP_OUTDOOR,
        MAP_INDOOR
    }

    static class Program
    {
        public static ZeldaRom myROM = new ZeldaRom();
        public static Map currentMap;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
