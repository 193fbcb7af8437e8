// Stand-in for the back-office host's plugin API (not the real assembly): message boxes, the search box, the
// nomenclature editors and the framework's helper extensions. Members were written from the plugins' calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Resto.BackApi.Host;
using Resto.Data;
using Resto.Framework.Data;

namespace Resto.Framework.Common
{
    public static partial class Extensions
    {
        public static bool NotIn<T>(this T item, IEnumerable<T> items) => !items.Contains(item);

        public static bool IsNullOrWhiteSpace(this string text) => string.IsNullOrWhiteSpace(text);

        public static void AddRange<T>(this ICollection<T> list, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                list.Add(item);
        }

        public static int RemoveAll<T>(this IList<T> list, Func<T, bool> match)
        {
            var removed = list.Where(match).ToList();
            foreach (var item in removed)
                list.Remove(item);
            return removed.Count;
        }
    }
}

namespace Resto.UI.Common.Helpers
{
    /// <summary>The back office's message boxes (BackHost prints them and answers them from its input).</summary>
    public static partial class GuiUtil
    {
        public static void ShowErrorMessage(IWin32Window owner, string text, string caption) =>
            MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);

        public static DialogResult ShowYesNoMessageBox(IWin32Window owner, string text) =>
            MessageBox.Show(owner, text, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

        public static DialogResult ShowMessageBox(IWin32Window owner, string text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) =>
            MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
    }
}

namespace Resto.UI.Common.Properties
{
    public static partial class Resources
    {
        public static string SaveDataCaption => "Save data";
    }
}

namespace Resto.UI.Common
{
    /// <summary>A search box with previous/next buttons; subclasses move through their own list.</summary>
    public partial class RestoSearchControl : UserControl
    {
        private readonly System.Windows.Forms.TextBox _text = new System.Windows.Forms.TextBox { Name = "searchText", Dock = DockStyle.Fill };

        public RestoSearchControl()
        {
            Height = 24;
            var previous = new Button { Name = "searchPrevious", Text = "<", Dock = DockStyle.Right, Width = 30 };
            var next = new Button { Name = "searchNext", Text = ">", Dock = DockStyle.Right, Width = 30 };
            Controls.Add(_text);
            Controls.Add(previous);
            Controls.Add(next);
            _text.TextChanged += (s, e) => RefreshNavigation();
            previous.Click += (s, e) => Previous();
            next.Click += (s, e) => Next();
        }

        public string SearchString => _text.Text;

        /// <summary>Shows the text black when found, red when not.</summary>
        protected void SetTextColor(bool found) => _text.ForeColor = found ? Color.Black : Color.Red;

        protected virtual void RefreshNavigation() => SetTextColor(true);
        protected virtual void Previous() { }
        protected virtual void Next() { }
    }

    /// <summary>Opens the host's product and product group editors.</summary>
    public partial class NomenclatureEditorsInstance
    {
        public static NomenclatureEditorsInstance Instance { get; } = new NomenclatureEditorsInstance();

        public void OpenProductEditor(Guid productId) => Open(EntityManager.INSTANCE.Get<Product>(productId), "Product");

        public void OpenProductGroupEditor(Guid groupId) => Open(EntityManager.INSTANCE.Get<ProductGroup>(groupId), "Product group");

        private static void Open(ProductTreeEntity entity, string kind)
        {
            if (entity == null)
                return;
            BackHostState.Current.Print($"[HOST] {kind.ToLower()} editor opened: {entity.Name} ({entity.Num})");
            new NomenclatureManagement.EntityEditorForm(entity, kind).Show();
        }
    }
}

namespace NomenclatureManagement
{
    /// <summary>The nomenclature editor window: the entity's fields, editable.</summary>
    public partial class EntityEditorForm : Form
    {
        public EntityEditorForm(ProductTreeEntity entity, string kind)
        {
            Text = $"{kind}: {entity.Name}";
            Size = new Size(400, 400);
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = entity });
        }
    }
}
