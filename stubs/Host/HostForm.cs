// Stand-in for the host program: a window that loads the plug-in and shows its menu.
using System;
using System.Globalization;
using System.Windows.Forms;
using SMath.Manager;

namespace Host
{
    public class HostForm : Form
    {
        private readonly IPluginCustomRegion plugin = new DevelopmentTools.Implementer();
        private readonly SessionProfile sessionProfile = new SessionProfile {
            DecimalSymbol = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0],
            ArgumentsSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0]
        };

        public HostForm()
        {
            Text = "Worksheet host";
            ClientSize = new System.Drawing.Size(640, 400);
            plugin.Initialize();
            var menuStrip = new MenuStrip();
            foreach (MenuButton button in plugin.GetMenuItems(sessionProfile))
                menuStrip.Items.Add(MenuItem(button));
            MainMenuStrip = menuStrip;
            Controls.Add(menuStrip);
            FormClosed += (sender, e) => plugin.Dispose();
        }

        private ToolStripMenuItem MenuItem(MenuButton button)
        {
            var item = new ToolStripMenuItem(button.Text);
            foreach (MenuButton child in button.Children)
                item.DropDownItems.Add(MenuItem(child));
            if (button.Action != null)
                item.Click += (sender, e) => button.Action(new MenuButtonArgs(sessionProfile));
            return item;
        }

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new HostForm());
        }
    }
}
