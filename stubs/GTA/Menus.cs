// Stand-in for the NativeUI menus and the iFruitAddon2 phone that the script draws in the game.
using System.Collections.Generic;

namespace NativeUI
{
    public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);

    public class UIMenuItem
    {
        public string Text { get; }
        public string RightLabel { get; private set; }
        public UIMenuItem(string text) { Text = text; }
        public void SetRightLabel(string text) => RightLabel = text;
    }

    public class UIMenu
    {
        public string Title { get; }
        public bool Visible { get; set; }
        public List<UIMenuItem> MenuItems { get; } = new List<UIMenuItem>();
        public event ItemSelectEvent OnItemSelect;
        public UIMenu(string title, string subtitle) { Title = title; }
        public void AddItem(UIMenuItem item) => MenuItems.Add(item);
        /// <summary>What the game does when the player picks an item of a visible menu.</summary>
        public void SelectItem(int index) => OnItemSelect?.Invoke(this, MenuItems[index], index);
    }

    public class MenuPool
    {
        public List<UIMenu> Menus { get; } = new List<UIMenu>();
        public void Add(UIMenu menu) => Menus.Add(menu);
        public void ProcessMenus() { }
    }
}

namespace iFruitAddon2
{
    public enum ContactIcon { Facebook, Lifeinvader, Pegasus }

    public delegate void ContactAnsweredEvent(iFruitContact contact);

    public class iFruitContact
    {
        public string Name { get; }
        public int DialTimeout { get; set; }
        public bool Active { get; set; }
        public ContactIcon Icon { get; set; }
        public bool InCall { get; private set; }
        public event ContactAnsweredEvent Answered;
        public iFruitContact(string name) { Name = name; }
        /// <summary>What the phone does when the player calls this contact and it answers.</summary>
        public void Call() { if (!Active) return; InCall = true; Answered?.Invoke(this); }
        public void EndCall() => InCall = false;
    }

    public class CustomiFruit
    {
        public List<iFruitContact> Contacts { get; } = new List<iFruitContact>();
        public void Update() { }
    }
}
