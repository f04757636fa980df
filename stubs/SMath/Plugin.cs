// Stand-in for the host program: the plug-in contract and the menu types that the host shows.
using System;
using System.Collections.Generic;
using SMath.Manager;

namespace SMath.Control
{
    public abstract class RegionBase
    {
    }
}

namespace SMath.Manager
{
    using SMath.Control;

    public interface IPluginCustomRegion : IDisposable
    {
        MenuButton[] GetMenuItems(SessionProfile sessionProfile);
        RegionBase CreateNew(SessionProfile sessionProfile);
        MenuButton[] GetContextMenuItems(MenuContext context);
        string TagName { get; }
        DragAndDropFileType[] DragAndDropFileTypes { get; }
        string[] SupportedClipboardFormats { get; }
        void Initialize();
        AssemblyInfo[] Dependences { get; }
    }

    public delegate void ButtonAction(MenuButtonArgs args);

    public enum MenuButtonBehavior
    {
        SubMenuSelect
    }

    public class MenuButton
    {
        public MenuButton(string text)
        {
            Text = text;
            Children = new List<MenuButton>();
        }

        public string Text { get; private set; }
        public MenuButtonBehavior Behavior { get; set; }
        public List<MenuButton> Children { get; private set; }
        public ButtonAction Action { get; private set; }

        public void AppendChild(string text, ButtonAction action)
        {
            Children.Add(new MenuButton(text) { Action = action });
        }
    }

    public class MenuButtonArgs
    {
        public MenuButtonArgs(SessionProfile sessionProfile)
        {
            SessionProfile = sessionProfile;
        }

        public SessionProfile SessionProfile { get; private set; }
        public RegionBase[] CurrentRegions { get; set; }
    }

    public class SessionProfile
    {
        public char DecimalSymbol { get; set; }
        public char ArgumentsSeparator { get; set; }
    }

    public class MenuContext
    {
    }

    public class DragAndDropFileType
    {
    }

    public class AssemblyInfo
    {
        public AssemblyInfo(string name, Version version, Guid guid)
        {
            Name = name;
            Version = version;
            Guid = guid;
        }

        public string Name { get; private set; }
        public Version Version { get; private set; }
        public Guid Guid { get; private set; }
    }
}
