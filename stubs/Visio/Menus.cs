// Stand-in for the Visio primary interop assembly: the old-style menu objects (UIObject,
// MenuSets, MenuSet, Menus, Menu, MenuItems, MenuItem). After Application.SetCustomMenus the
// drawing menu set appears on CommandBars.ActiveMenuBar: each Menu as a CommandBarPopup and each
// MenuItem as a CommandBarButton whose Caption and State read through to the MenuItem.
using System;
using System.Collections;
using System.Collections.Generic;
using Core = Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Visio
{
    /// <summary>
    /// Menu sets, menus and items are plain lists that change nothing on screen by themselves. The
    /// menu bar is rebuilt only by UpdateUI on the object installed as the application's custom
    /// menus, which Menu.Delete also calls. AddAt clamps its index, so an index past the end
    /// appends.
    /// </summary>
    public class UIObject
    {
        internal Application app;
        public UIObject() { MenuSets = new MenuSets(this); }
        public MenuSets MenuSets { get; }
        // Re-shows the menus when this object is the application's custom menus.
        public void UpdateUI() { if (app != null && app.CustomMenus == this) app.RebuildMenuBar(); }
    }

    public class MenuSets : IEnumerable
    {
        readonly UIObject ui; readonly List<MenuSet> list = new List<MenuSet>();
        internal MenuSets(UIObject u) { ui = u; }
        public int Count => list.Count;
        public MenuSet this[int index] => list[index];
        internal MenuSet Find(int id) { foreach (var s in list) if (s.SetID == id) return s; return null; }
        public MenuSet get_ItemAtID(int lID) { var s = Find(lID); if (s == null) throw new ArgumentException("No menu set " + lID); return s; }
        public MenuSet AddAtID(int lID) { var s = Find(lID); if (s != null) return s; s = new MenuSet(ui, lID); list.Add(s); return s; }
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class MenuSet
    {
        internal MenuSet(UIObject u, int id) { UIObject = u; SetID = id; Menus = new Menus(this); }
        internal UIObject UIObject { get; }
        public int SetID { get; }
        public Menus Menus { get; }
    }

    public class Menus : IEnumerable
    {
        readonly MenuSet set; internal readonly List<Menu> list = new List<Menu>();
        internal Menus(MenuSet s) { set = s; }
        public int Count => list.Count;
        public Menu this[int index] => list[index];
        public Menu Add() => AddAt(list.Count);
        public Menu AddAt(int lIndex)
        {
            var m = new Menu(this);
            list.Insert(Math.Max(0, Math.Min(lIndex, list.Count)), m);
            return m;
        }
        internal void Remove(Menu m) { list.Remove(m); set.UIObject.UpdateUI(); }
        public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
    }

    public class Menu
    {
        readonly Menus owner; MenuPopup popup;
        internal Menu(Menus o) { owner = o; MenuItems = new MenuItems(); }
        public string Caption { get; set; } = "";
        public MenuItems MenuItems { get; }
        public void Delete() { owner.Remove(this); }
        internal MenuPopup Popup => popup ?? (popup = new MenuPopup(this));
    }

    public class MenuItems : IEnumerable
    {
        readonly List<MenuItem> list = new List<MenuItem>();
        public int Count => list.Count;
        public MenuItem this[int index] => list[index];
        public MenuItem Add() => AddAt(list.Count);
        public MenuItem AddAt(int lIndex)
        {
            var it = new MenuItem(this);
            list.Insert(Math.Max(0, Math.Min(lIndex, list.Count)), it);
            return it;
        }
        internal void Remove(MenuItem it) { list.Remove(it); }
        public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();
    }

    public class MenuItem
    {
        readonly MenuItems owner; MenuItemButton button;
        internal MenuItem(MenuItems o) { owner = o; }
        public string Caption { get; set; } = "";
        public short State { get; set; }
        public int CmdNum { get; set; }
        public void Delete() { owner.Remove(this); }
        internal MenuItemButton Button => button ?? (button = new MenuItemButton(this));
    }

    // The menu bar's views of the menu objects.
    public class MenuPopup : Core.CommandBarPopup
    {
        internal MenuPopup(Menu m) { Menu = m; }
        public Menu Menu { get; }
        public override string Caption { get => Menu.Caption; set => Menu.Caption = value; }
        public override void Delete(object Temporary = null) { base.Delete(Temporary); Menu.Delete(); }
    }

    public class MenuItemButton : Core.CommandBarButton
    {
        internal MenuItemButton(MenuItem it) { MenuItem = it; Id = it.CmdNum; }
        public MenuItem MenuItem { get; }
        public override string Caption { get => MenuItem.Caption; set => MenuItem.Caption = value; }
        public override Core.MsoButtonState State
        {
            get => MenuItem.State == (short)VisUIButtonState.visButtonDown ? Core.MsoButtonState.msoButtonDown : Core.MsoButtonState.msoButtonUp;
            set => MenuItem.State = (short)(value == Core.MsoButtonState.msoButtonDown ? VisUIButtonState.visButtonDown : VisUIButtonState.visButtonUp);
        }
    }
}
