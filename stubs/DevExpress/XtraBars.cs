// Stand-in for the DevExpress bars and ribbon that src/ uses: the ribbon is a menu strip with one
// menu a page, one submenu a group and one entry an item; the status bar is a status strip.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility
    {
        Always,
        Never
    }

    public enum BarItemPaintStyle
    {
        Standard,
        CaptionGlyph
    }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; private set; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    /// <summary>
    /// A command shown by one tool strip entry (a link) in each place it was added to.
    /// </summary>
    public class BarItem : Component
    {
        private readonly List<ToolStripItem> links = new List<ToolStripItem>();
        private string caption = string.Empty;
        private bool enabled = true;
        private BarItemVisibility visibility = BarItemVisibility.Always;

        public event ItemClickEventHandler ItemClick;

        public int Id { get; set; }
        public string Name { get; set; }

        public string Caption
        {
            get { return caption; }
            set { caption = value; RefreshLinks(); }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    RefreshLinks();
                }
            }
        }

        public BarItemVisibility Visibility
        {
            get { return visibility; }
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    RefreshLinks();
                }
            }
        }

        internal ToolStripItem CreateLink(bool inMenu)
        {
            ToolStripItem link = CreateToolStripItem(inMenu);
            link.Click += delegate
            {
                if (ItemClick != null)
                {
                    ItemClick(this, new ItemClickEventArgs(this));
                }
            };
            links.Add(link);
            UpdateLink(link);
            return link;
        }

        protected virtual ToolStripItem CreateToolStripItem(bool inMenu)
        {
            return inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
        }

        protected virtual void UpdateLink(ToolStripItem link)
        {
            link.Text = caption;
            link.Enabled = enabled;
            link.Visible = visibility == BarItemVisibility.Always;
        }

        protected void RefreshLinks()
        {
            foreach (ToolStripItem link in links)
            {
                UpdateLink(link);
            }
        }
    }

    public class BarButtonItem : BarItem
    {
        private Image largeGlyph;
        private BarItemPaintStyle paintStyle;

        public Image LargeGlyph
        {
            get { return largeGlyph; }
            set { largeGlyph = value; RefreshLinks(); }
        }

        public BarItemPaintStyle PaintStyle
        {
            get { return paintStyle; }
            set { paintStyle = value; RefreshLinks(); }
        }

        protected override void UpdateLink(ToolStripItem link)
        {
            base.UpdateLink(link);
            link.Image = largeGlyph;
            link.DisplayStyle = paintStyle == BarItemPaintStyle.CaptionGlyph ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Text;
        }
    }

    /// <summary>
    /// An item that shows an editor; with a progress bar editor it is a progress bar whose range
    /// comes from the editor and whose value is EditValue. Changes between BeginUpdate and
    /// EndUpdate show at EndUpdate.
    /// </summary>
    public class BarEditItem : BarItem
    {
        private object editValue;
        private int updates;

        public RepositoryItem Edit { get; set; }
        public int Width { get; set; }

        public object EditValue
        {
            get { return editValue; }
            set
            {
                editValue = value;
                if (updates == 0)
                {
                    RefreshLinks();
                }
            }
        }

        public void BeginUpdate()
        {
            updates++;
        }

        public void EndUpdate()
        {
            if (--updates == 0)
            {
                RefreshLinks();
            }
        }

        protected override ToolStripItem CreateToolStripItem(bool inMenu)
        {
            return Edit is RepositoryItemProgressBar ? new ToolStripProgressBar() : base.CreateToolStripItem(inMenu);
        }

        protected override void UpdateLink(ToolStripItem link)
        {
            base.UpdateLink(link);
            ToolStripProgressBar bar = link as ToolStripProgressBar;
            RepositoryItemProgressBar settings = Edit as RepositoryItemProgressBar;
            if (bar == null || settings == null)
            {
                return;
            }

            if (Width > 0)
            {
                bar.Width = Width;
            }
            bar.Minimum = settings.Minimum;
            bar.Maximum = Math.Max(settings.Minimum, settings.Maximum);
            int value = Convert.ToInt32(editValue);
            bar.Value = Math.Min(Math.Max(value, bar.Minimum), bar.Maximum);

            // The title is the position in percent, in the display format.
            int span = bar.Maximum - bar.Minimum;
            int percent = span == 0 ? 0 : (bar.Value - bar.Minimum) * 100 / span;
            bar.ToolTipText = settings.ShowTitle ? (Caption + " " + settings.DisplayFormat.Format(percent)).Trim() : Caption;
        }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    public class RibbonForm : XtraForm
    {
        public RibbonControl Ribbon { get; set; }
        public RibbonStatusBar StatusBar { get; set; }
    }

    /// <summary>
    /// The ribbon as a menu strip: the application icon, one menu a page, and the application
    /// caption at the right.
    /// </summary>
    public class RibbonControl : MenuStrip, ISupportInitialize
    {
        private readonly ToolStripLabel applicationLabel = new ToolStripLabel();
        private readonly ToolStripLabel captionLabel = new ToolStripLabel();
        private readonly ItemCollection<BarItem> items = new ItemCollection<BarItem>(null);
        private readonly ItemCollection<RibbonPage> pages;
        private readonly ItemCollection<RepositoryItem> repositoryItems = new ItemCollection<RepositoryItem>(null);

        public RibbonControl()
        {
            applicationLabel.Visible = false;
            captionLabel.Alignment = ToolStripItemAlignment.Right;
            base.Items.Add(applicationLabel);
            base.Items.Add(captionLabel);
            pages = new ItemCollection<RibbonPage>(page => base.Items.Insert(base.Items.IndexOf(captionLabel), page.Menu));
        }

        public new ItemCollection<BarItem> Items
        {
            get { return items; }
        }

        public ItemCollection<RibbonPage> Pages
        {
            get { return pages; }
        }

        public ItemCollection<RepositoryItem> RepositoryItems
        {
            get { return repositoryItems; }
        }

        /// <summary>
        /// Unlike DevExpress, where SelectedPage switches the ribbon to that page, this stub only
        /// stores the value.
        /// </summary>
        public RibbonPage SelectedPage { get; set; }
        public RibbonStatusBar StatusBar { get; set; }
        public int MaxItemId { get; set; }
        public bool Minimized { get; set; }

        /// <summary>
        /// Unlike DevExpress, which shows the application caption in the ribbon form's title bar,
        /// this stub shows it as a label at the right end of the strip.
        /// </summary>
        public string ApplicationCaption
        {
            get { return captionLabel.Text; }
            set { captionLabel.Text = value; }
        }

        public Image ApplicationIcon
        {
            get { return applicationLabel.Image; }
            set
            {
                applicationLabel.Image = value;
                applicationLabel.Visible = value != null;
            }
        }

        public void BeginInit()
        {
        }

        /// <summary>
        /// A menu strip is one line high, whatever size the designer gave the ribbon.
        /// </summary>
        public void EndInit()
        {
            FitHeight(this);
        }

        /// <summary>
        /// Sets a strip's height to that of its tallest item, shown or not, so that the controls
        /// docked beside it keep their place when items show or hide.
        /// </summary>
        internal static void FitHeight(ToolStrip strip)
        {
            int height = 0;
            foreach (ToolStripItem item in strip.Items)
            {
                height = Math.Max(height, item.GetPreferredSize(Size.Empty).Height + item.Margin.Vertical);
            }
            strip.AutoSize = false;
            strip.Height = height + strip.Padding.Vertical;
        }
    }

    /// <summary>
    /// A part of the ribbon shown as a menu entry whose text is the part's caption.
    /// </summary>
    public abstract class RibbonMenuPart : Component
    {
        private readonly ToolStripMenuItem menu = new ToolStripMenuItem();

        internal ToolStripMenuItem Menu
        {
            get { return menu; }
        }

        public string Name { get; set; }

        public string Text
        {
            get { return menu.Text; }
            set { menu.Text = value; }
        }
    }

    public class RibbonPage : RibbonMenuPart
    {
        private readonly ItemCollection<RibbonPageGroup> groups;

        public RibbonPage()
        {
            groups = new ItemCollection<RibbonPageGroup>(group => Menu.DropDownItems.Add(group.Menu));
        }

        public ItemCollection<RibbonPageGroup> Groups
        {
            get { return groups; }
        }
    }

    public class RibbonPageGroup : RibbonMenuPart
    {
        private readonly ItemCollection<BarItem> itemLinks;

        public RibbonPageGroup()
        {
            itemLinks = new ItemCollection<BarItem>(item => Menu.DropDownItems.Add(item.CreateLink(true)));
        }

        public ItemCollection<BarItem> ItemLinks
        {
            get { return itemLinks; }
        }
    }

    public class RibbonStatusBar : StatusStrip
    {
        private readonly ItemCollection<BarItem> itemLinks;

        public RibbonStatusBar()
        {
            itemLinks = new ItemCollection<BarItem>(item =>
            {
                base.Items.Add(item.CreateLink(false));
                RibbonControl.FitHeight(this);
            });
        }

        public RibbonControl Ribbon { get; set; }

        public ItemCollection<BarItem> ItemLinks
        {
            get { return itemLinks; }
        }
    }
}
