// Stand-in for the back-office host's plugin API (not the real assembly): the nav-bar plugin, its menu and tab pages.
// Members were written from the plugins' calls; the behaviour is the in-memory host in Host/.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Resto.BackApi.Host;

namespace Resto.BackApi.Core.Plugin
{
    /// <summary>A plugin that adds one group to the back office's navigation bar.</summary>
    public partial interface INavBarPlugin
    {
        /// <summary>The group to show, or null for none.</summary>
        MenuGroup MenuGroup { get; }
        void SetAdapter(IPluginAdapter adapter);
    }

    /// <summary>What the back office hands the plugin at start.</summary>
    public partial interface IPluginAdapter { }

    public abstract partial class BaseMenuItem
    {
        protected BaseMenuItem(string caption) { Caption = caption; }
        public string Caption { get; }
    }

    /// <summary>A nav-bar item that opens a tab page.</summary>
    public partial class MenuItem : BaseMenuItem
    {
        public MenuItem(Resto.Framework.UI.Common.BaseTabPage tabPage, string caption) : base(caption) { TabPage = tabPage; }
        public Resto.Framework.UI.Common.BaseTabPage TabPage { get; }
    }

    public partial class MenuGroup
    {
        public MenuGroup(string caption, BaseMenuItem[] items, string id)
        {
            Caption = caption;
            Items = items;
            Id = id;
        }
        public string Caption { get; }
        public BaseMenuItem[] Items { get; }
        public string Id { get; }
    }
}

namespace Resto.BackApi.Core
{
    /// <summary>Base of the plugins' own tab pages.</summary>
    public abstract partial class PluginTabPageBase : Resto.Framework.UI.Common.BaseTabPage
    {
        protected PluginTabPageBase(string tabName) : base(tabName) { }
    }
}

namespace Resto.Framework.UI.Common
{
    /// <summary>A back-office tab: the host creates its control, loads it, and asks before closing it.</summary>
    public abstract partial class BaseTabPage
    {
        protected int tabHelpIndex;
        protected string tabBaseName;

        protected BaseTabPage(string tabBaseName) { this.tabBaseName = tabBaseName; }

        public abstract UserControl CreateControl();
        public virtual string GetTabPageName() => tabBaseName;
        public abstract string GetTabPageId();
        public virtual bool LoadData(UserControl control) => true;
        /// <summary>Called when the user closes the tab; false keeps it open.</summary>
        public virtual bool Closed(UserControl control) => true;
    }

    /// <summary>The back office's tab strip. BackHost docks <see cref="Tabs"/> in its window.</summary>
    public partial class TabManager
    {
        public static TabManager INSTANCE { get; } = new TabManager();

        public TabControl Tabs { get; } = new TabControl { Dock = DockStyle.Fill };

        /// <summary>Opens the page (or selects it when open already): creates its control and loads its data.</summary>
        public void Open(BaseTabPage page)
        {
            var open = Tabs.TabPages.Cast<TabPage>().FirstOrDefault(t => ((BaseTabPage)t.Tag).GetTabPageId() == page.GetTabPageId());
            if (open != null)
            {
                Tabs.SelectedTab = open;
                return;
            }
            var control = page.CreateControl();
            control.Dock = DockStyle.Fill;
            var tab = new TabPage(page.GetTabPageName()) { Tag = page };
            tab.Controls.Add(control);
            Tabs.TabPages.Add(tab);
            Tabs.SelectedTab = tab;
            BackHostState.Current.Print($"[HOST] tab '{tab.Text}' opened");
            page.LoadData(control);
        }

        public IEnumerable<TabPage> OpenTabs => Tabs.TabPages.Cast<TabPage>();

        public UserControl CurrentControl => (UserControl)Tabs.SelectedTab?.Controls[0];

        /// <summary>The user's close button: the page may refuse.</summary>
        public bool CloseCurrentTab()
        {
            var tab = Tabs.SelectedTab;
            if (tab == null)
                return false;
            if (!((BaseTabPage)tab.Tag).Closed(CurrentControl))
            {
                BackHostState.Current.Print($"[HOST] tab '{tab.Text}' stays open");
                return false;
            }
            DeleteCurrentTab();
            return true;
        }

        public void DeleteCurrentTab()
        {
            var tab = Tabs.SelectedTab;
            if (tab == null)
                return;
            Tabs.TabPages.Remove(tab);
            BackHostState.Current.Print($"[HOST] tab '{tab.Text}' closed");
        }
    }
}
