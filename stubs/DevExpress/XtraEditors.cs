// Stand-in for the DevExpress editors that src/ uses: small working classes over Windows Forms,
// written from how src/ calls them, with only those members.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles
    {
        Default,
        NoBorder
    }

    public enum ButtonPredefines
    {
        Combo
    }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public ButtonPredefines Kind { get; private set; }
    }

    public class ComboBoxItem
    {
        public ComboBoxItem(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public override string ToString()
        {
            return Convert.ToString(Value);
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// The settings of an editor.
    /// </summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class RepositoryItemProgressBar : RepositoryItem
    {
        private readonly FormatInfo displayFormat = new FormatInfo();

        public RepositoryItemProgressBar()
        {
            Maximum = 100;
        }

        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public bool ShowTitle { get; set; }

        public FormatInfo DisplayFormat
        {
            get { return displayFormat; }
        }
    }

    /// <summary>
    /// The settings of a text or memo editor, applied to the editor's text box.
    /// </summary>
    public class RepositoryItemTextEdit : RepositoryItem
    {
        private readonly TextBox owner;

        /// <summary>
        /// Unlike DevExpress, whose repository items have no owner and can be shared by many
        /// editors, this stub wraps one text box and passes ReadOnly and the update calls straight
        /// to it.
        /// </summary>
        public RepositoryItemTextEdit(TextBox owner)
        {
            this.owner = owner;
        }

        public bool ReadOnly
        {
            get { return owner.ReadOnly; }
            set { owner.ReadOnly = value; }
        }

        public void BeginUpdate()
        {
            owner.SuspendLayout();
        }

        public void EndUpdate()
        {
            owner.ResumeLayout();
        }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private readonly CheckBox owner;

        public RepositoryItemCheckEdit(CheckBox owner)
        {
            this.owner = owner;
        }

        public string Caption
        {
            get { return owner.Text; }
            set { owner.Text = value; }
        }
    }

    public class RepositoryItemComboBox : RepositoryItem
    {
        private readonly ItemCollection<object> items;
        private readonly ItemCollection<EditorButton> buttons = new ItemCollection<EditorButton>(null);

        public RepositoryItemComboBox(ComboBox owner)
        {
            items = new ItemCollection<object>(item => owner.Items.Add(item));
        }

        public ItemCollection<object> Items
        {
            get { return items; }
        }

        public ItemCollection<EditorButton> Buttons
        {
            get { return buttons; }
        }
    }
}

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }

    public static class XtraMessageBox
    {
        /// <summary>
        /// Unlike DevExpress, whose XtraMessageBox shows a skinned form of its own, this stub shows
        /// the standard system message box.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }

    public class SimpleButton : Button
    {
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
        }
    }

    public class TextEdit : TextBox
    {
        private readonly RepositoryItemTextEdit properties;

        public TextEdit()
        {
            properties = new RepositoryItemTextEdit(this);
        }

        public RepositoryItemTextEdit Properties
        {
            get { return properties; }
        }
    }

    /// <summary>
    /// A text editor of several lines that scrolls.
    /// </summary>
    public class MemoEdit : TextEdit
    {
        public MemoEdit()
        {
            Multiline = true;
            ScrollBars = ScrollBars.Vertical;
        }
    }

    /// <summary>
    /// A group with a caption.
    /// </summary>
    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public new BorderStyles BorderStyle
        {
            set { base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class CheckEdit : CheckBox
    {
        private readonly RepositoryItemCheckEdit properties;

        public CheckEdit()
        {
            properties = new RepositoryItemCheckEdit(this);
        }

        public RepositoryItemCheckEdit Properties
        {
            get { return properties; }
        }
    }

    /// <summary>
    /// An editable combo box: its value is the text shown, whether picked from the list or typed.
    /// </summary>
    public class ComboBoxEdit : ComboBox
    {
        private readonly RepositoryItemComboBox properties;

        public ComboBoxEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDown;
            properties = new RepositoryItemComboBox(this);
        }

        public RepositoryItemComboBox Properties
        {
            get { return properties; }
        }

        public object EditValue
        {
            get { return Text; }
            set { Text = Convert.ToString(value); }
        }
    }
}
